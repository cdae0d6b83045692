/*
 * Binds the MATLAB Runtime and a compiled MATLAB library through P/Invoke and controls their
 * lifetime. Start initializes the runtime with -nojvm, so without the Java VM, and then the
 * library; it logs how long each step took and throws if either returns false. Stop shuts them
 * down in the opposite order. The private helpers move double arrays between managed memory and
 * mxArray objects for calls such as estimateTransferFunction.
 */
using System;
using System.Runtime.InteropServices;

using LORDETRO;

namespace SELTAVAN
{
    static class MatlabManagerCPP
    {
        private const string EVENT_SOURCE = nameof(MatlabManagerCPP);

        enum mxComplexity { mxREAL = 0, mxCOMPLEX = 1 };
        private const string MatlabRuntimePath = @"C:\Program Files\MATLAB\MATLAB Runtime\v94\runtime\win64\mclmcrrt9_4.dll";
        private const string BRARETECMatlabLibraryPath = "BRARETEC_MatlabLibrary.dll";

        [DllImport(MatlabRuntimePath, EntryPoint = "mclInitializeApplication_proxy")]
        static extern bool mclInitializeApplication(String[] args, Int32 count);

        [DllImport(MatlabRuntimePath, EntryPoint = "mclTerminateApplication_proxy")]
        static extern void mclTerminateApplication();

        /// <summary>
        /// complexity takes an mxComplexity value cast to int; mxREAL gives a real-only matrix.
        /// </summary>
        [DllImport(MatlabRuntimePath, EntryPoint = "mxCreateDoubleMatrix_800_proxy")]
        static extern IntPtr mxCreateDoubleMatrix(int numRows, int numCols, int complexity);

        [DllImport(MatlabRuntimePath, EntryPoint = "mxGetN_800_proxy")]
        static extern UInt32 mxGetN([In] IntPtr arr);

        [DllImport(MatlabRuntimePath, EntryPoint = "mxGetDoubles_800_proxy")]
        static extern IntPtr mxGetDoubles([In] IntPtr arr);

        [DllImport(MatlabRuntimePath, EntryPoint = "mxDestroyArray_800_proxy")]
        static extern IntPtr mxDestroyArray([In] IntPtr arr);

        [DllImport(MatlabRuntimePath, EntryPoint = "mxCreateDoubleScalar_800_proxy")]
        static extern IntPtr mxCreateDoubleScalar([In] double value);
        
        [DllImport(BRARETECMatlabLibraryPath, EntryPoint = "BRARETEC_MatlabLibraryInitialize")]
        static extern bool BRARETEC_MatlabLibraryInitialize();

        [DllImport(BRARETECMatlabLibraryPath, EntryPoint = "BRARETEC_MatlabLibraryTerminate")]
        static extern void BRARETEC_MatlabLibraryTerminate();

        /// <summary>
        /// Cdecl, unlike the other imports; in the mlf calling form nargout is the number of
        /// requested outputs, and the numerator and denominator mxArray pointers are written back
        /// through the ref parameters.
        /// </summary>
        [DllImport(BRARETECMatlabLibraryPath, EntryPoint = "mlfEstimateTransferFunction", CallingConvention = CallingConvention.Cdecl)]
        private static extern void estimateTransferFunction(int nargout, ref IntPtr pNumOut, ref IntPtr pDenOut, [In] IntPtr pInput, [In] IntPtr pOutput, [In] IntPtr pTs);

        /// <summary>
        /// Holds the result of the most recent initialization call in Start; Stop does nothing
        /// while it is false.
        /// </summary>
        private static bool IsInitialized { get; set; } = false;

        public static void Start()
        {
            LogManager.LogInformationAsync(EVENT_SOURCE, "Initializing MATLAB Runtime...", false);
            string[] options = new string[] { "-nojvm" };
            DateTime tStart = DateTime.Now;
            IsInitialized = mclInitializeApplication(options, options.Length);
            TimeSpan tInit = DateTime.Now - tStart;
            if (!IsInitialized)
            {
                throw new Exception("MATLAB Runtime initialization failed.");
            }
            LogManager.LogInformationAsync(EVENT_SOURCE, string.Format("MATLAB Runtime initialized. Elapsed: {0:0.0} sec", tInit.TotalSeconds), false);

            LogManager.LogInformationAsync(EVENT_SOURCE, "Initializing Tuning Libary...", false);
            tStart = DateTime.Now;
            IsInitialized = BRARETEC_MatlabLibraryInitialize();
            tInit = DateTime.Now - tStart;
            if (!IsInitialized)
            {
                throw new Exception("Tuning Libary initialization failed.");
            }
            LogManager.LogInformationAsync(EVENT_SOURCE, string.Format("Tuning Libary initialized. Elapsed: {0:0.0} sec", tInit.TotalSeconds), false);
        }

        public static void Stop(string caller, string reason)
        {
            if (!IsInitialized) { return; }

            // The library is terminated before mclTerminateApplication, reversing the order of
            // Start, so it shuts down while the runtime it runs on is still up.
            BRARETEC_MatlabLibraryTerminate();
            LogManager.LogInformationAsync(EVENT_SOURCE, string.Format("BRARETEC MatlabLibrary terminated.\n\t\t\tCaller: {0}\n\t\t\tReason: {1}", caller, reason), false);
            mclTerminateApplication();
            LogManager.LogInformationAsync(EVENT_SOURCE, string.Format("MATLAB Runtime terminated.\n\t\t\tCaller: {0}\n\t\t\tReason: {1}", caller, reason), false);
        }
        #region Extract Matlab data

        /// <summary>
        /// Builds a Length×1 real double mxArray and copies the values into its data block; the
        /// caller owns the returned mxArray and releases it with mxDestroyArray.
        /// </summary>
        private static IntPtr GetPtrFromDoubleArray(double[] arrDouble)
        {
            IntPtr pArray = mxCreateDoubleMatrix(arrDouble.Length, 1, (int)mxComplexity.mxREAL);
            IntPtr pData = mxGetDoubles(pArray);
            Marshal.Copy(arrDouble, 0, pData, arrDouble.Length);  // from managed array to unmanaged memory: pData
            return pArray;
        }

        /// <summary>
        /// Sizes the result by mxGetN, the column count, so it reads a 1×N row of doubles; the
        /// mxArray itself is left for the caller to destroy.
        /// </summary>
        private static double[] GetDoubleArrayFromPtr(IntPtr pArray)
        {
            if (pArray == IntPtr.Zero)
            {
                throw new Exception("GetDoubleArrayFromPtr() got invalid input: null");
            }

            UInt32 arrSize = mxGetN(pArray);            
            double[] arrResult = new double[arrSize];            
            //mxGetDoubles() returns unmanaged memory pointer. 
            //Marshal.Copy() copies data from unmanaged memory to the managed array.
            Marshal.Copy(mxGetDoubles(pArray), arrResult, 0, (int)arrSize);

            return arrResult;
        }
        #endregion
    }
}
