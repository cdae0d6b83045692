/*
 * Holds a model step response as a list of time points, each carrying a target and a feedback
 * value. The MATLAB constructor pairs a time vector with the model response vector, rejects
 * vectors of unequal length and stores a target of 1 for every point. In binary form the data is
 * the point list as BinaryBuffer writes it: a 4-byte count followed by 24 bytes per point.
 */
using System.Collections.Generic;
using MathWorks.MATLAB.NET.Arrays;
using Newtonsoft.Json;
using LORDETRO;
using System.IO;

namespace SELTAVAN
{
    internal class Data_StepResponseData : ISerializableDataStructure
    {
        // Constructor
        public Data_StepResponseData()
        {
            ModelStepResponse = new List<Data_StepResponseDataPoint>();
        }

        public Data_StepResponseData(List<Data_StepResponseDataPoint> response)
        {
            // Keeps the caller's list itself rather than a copy.
            ModelStepResponse = response;
        }

        public Data_StepResponseData(MWArray mwTime, MWArray mwModelStepResponse)
        {
            //Take the data from matlab's MWArray to C#'s doubles[]. [row, col]
            double[] matlabTime                         = (double[])((MWNumericArray)mwTime).ToVector();
            double[] matlabModelStepResponse            = (double[])((MWNumericArray)mwModelStepResponse).ToVector();

            //Make sure they are same length
            if (matlabTime.Length != matlabModelStepResponse.Length) throw new ExceptionBRARETEC("Array Size mismatch time.Length != stepResponse.Length");

            //Create the list of data points.
            ModelStepResponse = new List<Data_StepResponseDataPoint>();

            //Insert Data
            for (int itt = 0; itt < matlabTime.Length; itt++)
            {
                ModelStepResponse.Insert(itt, new Data_StepResponseDataPoint(matlabTime[itt], 1, matlabModelStepResponse[itt])); // 1.0 is the reference step value selected in autotune service 
            }
        }

        // ___Members___
        public List<Data_StepResponseDataPoint> ModelStepResponse { get; set; }

        // _____ISerialize_____
        public int SerializedSize
        {
            get
            {
                int size = 0;
                // An empty list leaves size at 0, so the result is just the count.
                if(ModelStepResponse.Count > 0)
                {
                    size = ModelStepResponse[0].SerializedSize;
                }

                // The 4 bytes are the Int32 list count that BinaryBuffer.SerializeList writes.
                return 4 + (size * ModelStepResponse.Count);
            }
        }

        public void Serialize(BinaryWriter writerBIN)
        {
            // 200 points serialize to 4 + 200 × 24 = 4804 bytes, the value SerializedSize returns.
            BinaryBuffer.SerializeList(ModelStepResponse, writerBIN, (writer, value) =>
            {
                value.Serialize(writer);
                return;
            });
        }

        public void Deserialize(SCHEMA_AUTOTUNE schema, BinaryReader readerBIN)
        {
            // Replaces the list with one freshly read from the stream rather than appending to the
            // current list.
            this.ModelStepResponse = BinaryBuffer.DeserializeStructureList<Data_StepResponseDataPoint>(schema, readerBIN);
        }
        // overrides
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
