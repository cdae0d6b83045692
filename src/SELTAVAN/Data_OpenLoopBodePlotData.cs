/*
 * Holds an open-loop frequency response twice over, as measured (raw) points and as fitted model
 * points, sharing one frequency axis when built from MATLAB output. The MATLAB constructor checks
 * that all five vectors have the same length and pairs each frequency with its raw and its model
 * magnitude and phase. The binary form is the raw list followed by the model list, each written by
 * BinaryBuffer with its own count. Deserialize reads them back in that order.
 */
using System.Collections.Generic;
using MathWorks.MATLAB.NET.Arrays;
using Newtonsoft.Json;
using LORDETRO;
using System.IO;

namespace SELTAVAN
{
    internal class Data_OpenLoopBodePlotData : ISerializableDataStructure
    {
        // Constructor
        public Data_OpenLoopBodePlotData()
        {
            RawOpenLoopData = new List<Data_BodePlotPoint>();
            ModelOpenLoopData = new List<Data_BodePlotPoint>();
        }
        public Data_OpenLoopBodePlotData(List<Data_BodePlotPoint> raw, List<Data_BodePlotPoint> model)
        {
            // Stores the caller's lists as given; here the two may differ in length, unlike after
            // the MATLAB constructor.
            RawOpenLoopData = raw;
            ModelOpenLoopData = model;
        }

        public Data_OpenLoopBodePlotData(MWArray mwFreq, MWArray mwRawMag, MWArray mwRawPhase, MWArray mwModelMag, MWArray mwModelPhase)
        {
            //Take the data from matlab's MWArray to C#'s doubles[]. [row, col]
            double[] matlabFrequency    = (double[])((MWNumericArray)mwFreq).ToVector();
            double[] matlabRawMagnitude = (double[])((MWNumericArray)mwRawMag).ToVector();
            double[] matlabRawPhase     = (double[])((MWNumericArray)mwRawPhase).ToVector();
            double[] matlabMagnitude    = (double[])((MWNumericArray)mwModelMag).ToVector();
            double[] matlabPhase        = (double[])((MWNumericArray)mwModelPhase).ToVector();

            //Make sure they are same length
            if (matlabFrequency.Length != matlabRawMagnitude.Length || matlabFrequency.Length != matlabMagnitude.Length || matlabFrequency.Length != matlabRawPhase.Length || matlabFrequency.Length != matlabPhase.Length) throw new ExceptionBRARETEC("Array Size mismatch frequency.Length != magnitude.Length != phase.Length");

            //Create the list of data points.
            RawOpenLoopData = new List<Data_BodePlotPoint>();
            ModelOpenLoopData = new List<Data_BodePlotPoint>();

            //Insert Data
            for (int itt = 0; itt < matlabFrequency.Length; itt++)
            {
                // Both lists get the same frequency at index itt, so raw and model points line up
                // one to one.
                RawOpenLoopData.Insert(itt, new Data_BodePlotPoint(matlabFrequency[itt], matlabRawMagnitude[itt], matlabRawPhase[itt]));
                ModelOpenLoopData.Insert(itt, new Data_BodePlotPoint(matlabFrequency[itt], matlabMagnitude[itt], matlabPhase[itt]));
            }
        }

        // ___Members___
        public List<Data_BodePlotPoint> RawOpenLoopData         { get; set; }
        public List<Data_BodePlotPoint> ModelOpenLoopData       { get; set; }

        // _____ISerialize_____
        public int SerializedSize
        {
            get
            {
                int modelSize = 0;
                int rawDataSize = 0; 
                // Each list is sized on its own, since either may be empty.
                if (RawOpenLoopData.Count > 0)
                {
                    rawDataSize = RawOpenLoopData[0].SerializedSize;
                }
                if (ModelOpenLoopData.Count > 0)
                {
                    modelSize = ModelOpenLoopData[0].SerializedSize;
                }

                // The 8 covers the two 4-byte list counts: 50 points in each list give 8 + 50 × 24
                // + 50 × 24 = 2408.
                return 8 + (rawDataSize * RawOpenLoopData.Count) + (modelSize * ModelOpenLoopData.Count);
            }
        }

        public void Serialize(BinaryWriter writerBIN)
        {
            BinaryBuffer.SerializeList(RawOpenLoopData, writerBIN, (writer, value) => 
            {
                value.Serialize(writer);
                return;
            });

            BinaryBuffer.SerializeList(ModelOpenLoopData, writerBIN, (writer, value) => 
            {
                value.Serialize(writer);
                return;
            });
        }

        public void Deserialize(SCHEMA_AUTOTUNE schema, BinaryReader readerBIN)
        {
            // Raw is read first, then model, mirroring Serialize; swapping them would exchange
            // measured and model data without any error.
            this.RawOpenLoopData = BinaryBuffer.DeserializeStructureList<Data_BodePlotPoint>(schema, readerBIN);
            this.ModelOpenLoopData = BinaryBuffer.DeserializeStructureList<Data_BodePlotPoint>(schema, readerBIN);
        }
        // overrides
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
