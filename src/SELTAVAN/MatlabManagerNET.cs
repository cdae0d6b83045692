/*
 * Wraps a compiled MATLAB library behind static methods. Each method converts the service's data
 * objects to MATLAB numeric arrays, calls a library function and wraps the outputs back into data
 * objects. The library instance is one static field set by CreateInstance, and the wrappers use it
 * without a null check. CreateInstance must therefore succeed first, or the wrappers throw
 * NullReferenceException. ProcessOpenLoopData chains four library calls and feeds the transfer
 * function from the first call into the other three. Each wrapper times its work and logs the
 * duration only when verbose logging is on.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MathWorks.MATLAB.NET.Arrays;

using LORDETRO;
using BRARETEC_MatlabLibrary;

namespace SELTAVAN
{
    static class MatlabManagerNET
    {
        private const String EVENT_SOURCE = nameof(MatlabManagerNET);

        #region Initialization

        /// <summary>
        /// Shared by all wrappers. It is null until InitializeMatlabLibrary succeeds and is set
        /// back to null if construction fails; IsInitialized reports exactly this.
        /// </summary>
        private static Class1 MatlabBRARETEC;

        public static void CreateInstance()
        {
            InitializeMatlabLibrary();
        }

        public static bool IsInitialized
        {
            get
            {
                return MatlabBRARETEC != null;
            }
        }

        #endregion

        #region Wrappers

        /// <param name="gains"></param>
        /// <param name="transferFunction"></param>
        public static Data_ClosedLoopBodePlotData CalculateClosedLoopFrequencyResponse
        (
            Data_CalculatedGains gains,
            Data_TransferFunction transferFunction
        )
        {
            if (Properties.Settings.Default.LogVerbose)
            {
                LogManager.LogInformationAsync(EVENT_SOURCE, $"Calling {nameof(BRARETEC_MatlabLibrary)}.{ nameof(CalculateClosedLoopFrequencyResponse)}()...");
            }

            DateTime startTime = DateTime.Now;
            // The leading integer is the number of outputs requested from the MATLAB function; all
            // four go into the Bode plot data. Coefficients are passed as 1×N row vectors.
            var resultClosedLoopFrequencyResponse = MatlabBRARETEC.getCloseLoopResponse
            (
                4, 
                new MWNumericArray(gains.Kp),
                new MWNumericArray(gains.Ki),
                new MWNumericArray(1, transferFunction.Numerators.Count, transferFunction.Numerators.ToArray()),
                new MWNumericArray(1, transferFunction.Denominators.Count, transferFunction.Denominators.ToArray()) 
            );
            // Elapsed time covers only the library call, not the wrapping of its results.
            var elapsed = DateTime.Now - startTime;

            if (Properties.Settings.Default.LogVerbose)
            {
                LogManager.LogInformationAsync(EVENT_SOURCE, $"{nameof(BRARETEC_MatlabLibrary)}.{ nameof(CalculateClosedLoopFrequencyResponse)}(): Elapsed: {elapsed.TotalSeconds:0.0} sec.");
            }

            return new Data_ClosedLoopBodePlotData
            (
                resultClosedLoopFrequencyResponse[0], 
                resultClosedLoopFrequencyResponse[1], 
                resultClosedLoopFrequencyResponse[2], 
                resultClosedLoopFrequencyResponse[3]
            );
        }

        /// <param name="transferFunction"></param>
        public static Data_StepResponseData CalculateOpenLoopStepResponse
        (
            Data_TransferFunction transferFunction
        )
        {
            if (Properties.Settings.Default.LogVerbose)
            {
                LogManager.LogInformationAsync(EVENT_SOURCE, $"Calling {nameof(BRARETEC_MatlabLibrary)}.{ nameof(CalculateOpenLoopStepResponse)}()...");
            }

            DateTime startTime = DateTime.Now;
            // Two outputs are requested, and both go into the step response data.
            var resultOpenLoopStepResponse = MatlabBRARETEC.getStepResponse
            (
                2,
                new MWNumericArray(1, transferFunction.Numerators.Count, transferFunction.Numerators.ToArray()),
                new MWNumericArray(1, transferFunction.Denominators.Count, transferFunction.Denominators.ToArray())
            );
            var elapsed = DateTime.Now - startTime;

            if (Properties.Settings.Default.LogVerbose)
            {
                LogManager.LogInformationAsync(EVENT_SOURCE, $"{nameof(BRARETEC_MatlabLibrary)}.{ nameof(CalculateOpenLoopStepResponse)}(): Elapsed: {elapsed.TotalSeconds:0.0} sec.");
            }

            return new Data_StepResponseData
            (
                resultOpenLoopStepResponse[0],
                resultOpenLoopStepResponse[1]
            );
        }

        /// <param name="transferFunction"></param>
        public static Data_CalculatedGains CalculateGains(Data_TransferFunction transferFunction)
        {
            if (Properties.Settings.Default.LogVerbose)
            {
                LogManager.LogInformationAsync(EVENT_SOURCE, $"Calling {nameof(BRARETEC_MatlabLibrary)}.{ nameof(CalculateGains)}()...");
            }

            DateTime startTime = DateTime.Now;
            var resultGains = MatlabBRARETEC.calculateLoopGains
            (
                2,
                new MWNumericArray(1, transferFunction.Numerators.Count, transferFunction.Numerators.ToArray()),
                new MWNumericArray(1, transferFunction.Denominators.Count, transferFunction.Denominators.ToArray())
            );
            var elapsed = DateTime.Now - startTime;

            if (Properties.Settings.Default.LogVerbose)
            {
                LogManager.LogInformationAsync(EVENT_SOURCE, $"{nameof(BRARETEC_MatlabLibrary)}.{ nameof(CalculateGains)}(): Elapsed: {elapsed.TotalSeconds:0.0} sec.");
            }

            // Each of the two outputs is read as a scalar double through a numeric array cast; the
            // third gain is fixed at 0.
            return new Data_CalculatedGains((double)(MWNumericArray)resultGains[0],(double)(MWNumericArray)resultGains[1], 0);
        }

        /// <param name="openLoopDataInput"></param>
        public static Data_ProcessOpenLoopData_Output ProcessOpenLoopData
        (
            Data_ProcessOpenLoopData_Input openLoopDataInput
        )
        {
            if (Properties.Settings.Default.LogVerbose)
            {
                LogManager.LogInformationAsync(EVENT_SOURCE, $"Calling {nameof(BRARETEC_MatlabLibrary)}.{ nameof(ProcessOpenLoopData)}()...");
            }

            DateTime startTime = DateTime.Now;

            //Process Open Loop Data
            int matlabArgumentsLength = 1;

            // The buffer length is 1 for the device count, plus 4 per device for its key, the
            // sample interval and two length fields, plus 2 per sample for input and output. Two
            // devices with 3 and 5 samples give 1 + 8 + 16 = 25.
            matlabArgumentsLength += openLoopDataInput.OpenLoopData.Count * 4;
            
            foreach (var cmdData in openLoopDataInput.OpenLoopData)
            {

                matlabArgumentsLength += cmdData.Value.Count * 2;
            }
        
            var matLabArguments = new double[matlabArgumentsLength];

            // Slot 0 holds the number of devices, so the device blocks start at index 1.
            matLabArguments[0] = openLoopDataInput.OpenLoopData.Count;
            var argumentIndex = 1;

            //Dictionary structure:
            // {CommandUpper, {(Time, Input, Output)}}
            foreach (var device in openLoopDataInput.OpenLoopData)
            {
                // Each device block is laid out as key, sample interval, sample count, the input
                // values, the count again, then the output values. The interval is the difference
                // of the first two timestamps, so every device needs at least two samples. No
                // later timestamp is sent.
                matLabArguments[argumentIndex++] = device.Key;
                matLabArguments[argumentIndex++] = device.Value[1].Time - device.Value[0].Time;
                matLabArguments[argumentIndex++] = device.Value.Count;

                foreach (var dataPoint in device.Value)
                {
                    matLabArguments[argumentIndex++] = dataPoint.InputValue;
                }

                matLabArguments[argumentIndex++] = device.Value.Count;

                foreach (var dataPoint in device.Value)
                {
                    matLabArguments[argumentIndex++] = dataPoint.OutputValue;
                }
            }

            // The packed buffer goes in as a column vector, together with the model order and the
            // targeted loop as an integer. Eight outputs are requested. Outputs 3 and 4 hold the
            // numerator and denominator that the three calls below reuse.
            var resultProcessData = MatlabBRARETEC.processData
            (
                8,
                new MWNumericArray(matLabArguments.Length, 1, matLabArguments),
                new MWNumericArray(openLoopDataInput.Order),
                new MWNumericArray((int)openLoopDataInput.LoopTargeted)
            );

            //Calculate Gains
            var gains = MatlabBRARETEC.calculateLoopGains
            (
                2,
                resultProcessData[3],
                resultProcessData[4]
            );

            //Calculate Step Response
            var resultStepResponse = MatlabBRARETEC.getStepResponse
            (
                2,
                resultProcessData[3],
                resultProcessData[4]
            );

            //Calculate Closed Loop Response
            var closedLoopFrequencyResponse = MatlabBRARETEC.getCloseLoopResponse
            (
                4,
                gains[0],
                gains[1],
                resultProcessData[3],
                resultProcessData[4]
            );

            // This timing spans all four library calls. The MATLAB outputs pass straight from one
            // call to the next without being converted to .NET arrays in between.
            var elapsed = DateTime.Now - startTime;

            if (Properties.Settings.Default.LogVerbose)
            {
                LogManager.LogInformationAsync(EVENT_SOURCE, $"{nameof(BRARETEC_MatlabLibrary)}.{ nameof(ProcessOpenLoopData)}(): Elapsed: {elapsed.TotalSeconds:0.0} sec.");
            }

            // This constructor throws if the numerator and denominator lengths differ, and that
            // check runs only after all four library calls have finished.
            var transferFunction = new Data_TransferFunction(resultProcessData[3], resultProcessData[4]);
            var openLoopResponse = new Data_OpenLoopBodePlotData(resultProcessData[0], resultProcessData[1], resultProcessData[2], resultProcessData[5], resultProcessData[6]);
            var closedLoopResponse = new Data_ClosedLoopBodePlotData(closedLoopFrequencyResponse[0], closedLoopFrequencyResponse[1], closedLoopFrequencyResponse[2], closedLoopFrequencyResponse[3]);
            var openLoopStepResponse = new Data_StepResponseData(resultStepResponse[0], resultStepResponse[1]);
            var calculatedGains = new Data_CalculatedGains((double)(MWNumericArray)gains[0], (double)(MWNumericArray)gains[1], 0);

            return new Data_ProcessOpenLoopData_Output(openLoopResponse, closedLoopResponse, openLoopStepResponse, transferFunction, calculatedGains);
        }

        #endregion Wrappers

        private static void InitializeMatlabLibrary()
        {
            // Start and end of initialization are logged regardless of the verbose setting, unlike
            // the wrapper calls.
            LogManager.LogInformationAsync(EVENT_SOURCE, $"{nameof(BRARETEC_MatlabLibrary)} initialization started...");

            var startTime = DateTime.Now;
            try
            {
                MatlabBRARETEC = new BRARETEC_MatlabLibrary.Class1();
            }
            catch (Exception ex)
            {
                // Resetting to null keeps IsInitialized false after a failed construction; the
                // exception is then rethrown.
                MatlabBRARETEC = null;
                throw ex;
            }
            var elapsed = DateTime.Now - startTime;

            LogManager.LogInformationAsync(EVENT_SOURCE, $"{nameof(BRARETEC_MatlabLibrary)} initialized. Elapsed: {elapsed.TotalSeconds:0.0} sec");
        }

        private static void InitializeMatlabLibraryLazy()
        {
            LogManager.LogWarningAsync(EVENT_SOURCE, $"{nameof(BRARETEC_MatlabLibrary)} instance not created. Call {nameof(MatlabManagerNET)}.{nameof(CreateInstance)}() when your application starts.");

            InitializeMatlabLibrary();
        }
    }
}
