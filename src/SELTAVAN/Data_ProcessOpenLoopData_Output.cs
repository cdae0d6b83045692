/*
 * Bundles every result of open-loop processing: open-loop and closed-loop Bode data, the model
 * step response, the transfer function and the computed gains. Serialization concatenates the five
 * parts in that fixed order, and SerializedSize adds up their sizes. Deserialize fills the
 * existing member objects in place rather than creating new ones, so it relies on all five being
 * non-null, as the parameterless constructor ensures.
 */
using LORDETRO;
using Newtonsoft.Json;
using System.IO;
using MathWorks.MATLAB.NET.Arrays;

namespace SELTAVAN
{
    internal class Data_ProcessOpenLoopData_Output : ISerializableDataStructure
    {
        // Constructor
        public Data_ProcessOpenLoopData_Output()
        {
            OpenLoopBodePlotData = new Data_OpenLoopBodePlotData();
            ClosedLoopBodePlotData = new Data_ClosedLoopBodePlotData();
            OpenLoopStepResponseData = new Data_StepResponseData();
            TransferFunction = new Data_TransferFunction();
            Gains = new Data_CalculatedGains();
        }
        public Data_ProcessOpenLoopData_Output(Data_OpenLoopBodePlotData openLoopBodePlotData, Data_ClosedLoopBodePlotData closedLoopBodePlotData, Data_StepResponseData stepResponseDataPoints, Data_TransferFunction transferFunction, Data_CalculatedGains calculatedGains)
        {
            // References are stored as given and none is checked; a null member makes
            // SerializedSize, Serialize and Deserialize throw a NullReferenceException.
            OpenLoopBodePlotData = openLoopBodePlotData;
            ClosedLoopBodePlotData = closedLoopBodePlotData;
            OpenLoopStepResponseData = stepResponseDataPoints;
            TransferFunction = transferFunction;
            Gains = calculatedGains;
        }

        // ___Members___
        public Data_OpenLoopBodePlotData OpenLoopBodePlotData           { get; set; }
        public Data_ClosedLoopBodePlotData ClosedLoopBodePlotData       { get; set; }
        public Data_StepResponseData OpenLoopStepResponseData           { get; set; }
        public Data_TransferFunction TransferFunction                   { get; set; }
        public Data_CalculatedGains Gains                               { get; set; }


        // _____ISerialize_____
        public int SerializedSize
        {
            get
            {
                // Each part reports its own size, so this total follows the list lengths inside
                // the Bode data and the step data.
                return OpenLoopBodePlotData.SerializedSize + ClosedLoopBodePlotData.SerializedSize + OpenLoopStepResponseData.SerializedSize + TransferFunction.SerializedSize + Gains.SerializedSize;
            }
        }

        public void Serialize(BinaryWriter writerBIN)
        {
            // This order fixes the binary layout and must match Deserialize, because the parts
            // carry no tags.
            OpenLoopBodePlotData.Serialize(writerBIN);
            ClosedLoopBodePlotData.Serialize(writerBIN);
            OpenLoopStepResponseData.Serialize(writerBIN);
            TransferFunction.Serialize(writerBIN);
            Gains.Serialize(writerBIN);
        }

        public void Deserialize(SCHEMA_AUTOTUNE schema, BinaryReader readerBIN)
        {
            this.OpenLoopBodePlotData.Deserialize(schema, readerBIN);
            this.ClosedLoopBodePlotData.Deserialize(schema, readerBIN);
            this.OpenLoopStepResponseData.Deserialize(schema, readerBIN); 
            this.TransferFunction.Deserialize(schema, readerBIN); 
            this.Gains.Deserialize(schema, readerBIN); 
        }

        // overrides
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
