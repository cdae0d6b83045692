/*
 * Holds a closed-loop frequency response as a list of Bode points plus a bandwidth value, built
 * either from plain values or from MATLAB arrays returned by the runtime. The MATLAB constructor
 * flattens three equal-length vectors into points and reads the bandwidth as a scalar.
 * Serialization writes the point list through BinaryBuffer, followed by the bandwidth double, and
 * Deserialize reads them back in that order.
 */
using System.Collections.Generic;
using MathWorks.MATLAB.NET.Arrays;

using LORDETRO;
using Newtonsoft.Json;
using System.IO;

namespace SELTAVAN
{
    internal class Data_ClosedLoopBodePlotData
    {
        // Constructor
        public Data_ClosedLoopBodePlotData()
        {
            ModelClosedLoopData = new List<Data_BodePlotPoint>();
        }
        public Data_ClosedLoopBodePlotData(List<Data_BodePlotPoint> model, double bandwidth)
        {
            ModelClosedLoopData = model;
            BandWidth = bandwidth;
        }
        public Data_ClosedLoopBodePlotData(MWArray mwFreq, MWArray mwMag, MWArray mwPhase, MWArray mwBW)
        {
            //Take the data from matlab's MWArray to C#'s doubles[]. [row, col]
            double[] matlabFrequency    = (double[])((MWNumericArray)mwFreq).ToVector();
            double[] matlabMagnitude    = (double[])((MWNumericArray)mwMag).ToVector();
            double[] matlabPhase        = (double[])((MWNumericArray)mwPhase).ToVector();
            // The cast to double expects a scalar MATLAB array.
            BandWidth                   = (double)((MWNumericArray)mwBW);

            //Make sure they are same length
            if (matlabFrequency.Length != matlabMagnitude.Length || matlabFrequency.Length != matlabPhase.Length) throw new ExceptionBRARETEC("Array Size mismatch frequency.Length != magnitude.Length != phase.Length");

            //Create the list of data points.
            ModelClosedLoopData = new List<Data_BodePlotPoint>();

            //Insert Data
            for (int itt = 0; itt < matlabFrequency.Length; itt++)
            {
                // Inserting at index itt appends, because the list holds exactly itt items at that
                // point.
                ModelClosedLoopData.Insert(itt, new Data_BodePlotPoint(matlabFrequency[itt], matlabMagnitude[itt], matlabPhase[itt]));
            }
        }

        // ___Members___
        public List<Data_BodePlotPoint> ModelClosedLoopData     { get; set; }
        public double BandWidth                                 { get; set; }

        // _____ISerialize_____
        public int SerializedSize
        {
            get
            {
                int size = 0;
                // An empty list has no element to ask for its size, so size stays 0 and only the
                // fixed bytes remain.
                if(ModelClosedLoopData.Count >0)
                {
                    size = ModelClosedLoopData[0].SerializedSize;
                }

                // 4 bytes for the list count, 24 per point and 8 for the bandwidth: 100 points
                // give 4 + 2400 + 8 = 2412. The first point's size is enough because every Bode
                // point is 24 bytes.
                return 4 + (size * ModelClosedLoopData.Count) + 8;
            }
        }

        public void Serialize(BinaryWriter writerBIN)
        {
            BinaryBuffer.SerializeList(ModelClosedLoopData, writerBIN, (writer, value) => 
            {
                value.Serialize(writer);
                return;
            });
            writerBIN.Write(BandWidth);
        }

        public void Deserialize(SCHEMA_AUTOTUNE schema, BinaryReader readerBIN)
        {
            // Replaces the list with a new one read from the stream; the order, list then
            // bandwidth, must match Serialize.
            this.ModelClosedLoopData = BinaryBuffer.DeserializeStructureList<Data_BodePlotPoint>(schema, readerBIN);
            this.BandWidth = readerBIN.ReadDouble();
        }
        // overrides
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
