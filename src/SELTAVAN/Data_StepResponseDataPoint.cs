/*
 * Holds one sample of a step response: the time, the target the loop was asked to reach and the
 * feedback value. It moves through a binary stream as three 8-byte doubles in the order time,
 * target, feedback, and SerializedSize states the fixed 24 bytes.
 */
using LORDETRO;
using Newtonsoft.Json;
using System.IO;

namespace SELTAVAN
{
    internal class Data_StepResponseDataPoint : ISerializableDataStructure
    {
        // Constructor
        public Data_StepResponseDataPoint()
        {
            Time = 0.0;
            Target = 0.0;
            Feedback = 0.0;
        }
        public Data_StepResponseDataPoint(double time, double target, double feedback)
        {
            Time = time;
            Target = target;
            Feedback = feedback;
        }

        // ___Members___
        public double Time { get; set; }
        public double Target { get; set; }
        public double Feedback { get; set; }

        // _____ISerialize_____
        public int SerializedSize
        {
            get
            {
                // 3 × 8 bytes; keep this in step with the three writes in Serialize.
                return 24;
            }
        }

        public void Serialize(BinaryWriter writerBIN)
        {
            writerBIN.Write(Time);
            writerBIN.Write(Target);
            writerBIN.Write(Feedback);
        }

        public void Deserialize(SCHEMA_AUTOTUNE schema, BinaryReader readerBIN)
        {
            // Must read in the same order that Serialize writes, or the fields are swapped.
            this.Time = readerBIN.ReadDouble();
            this.Target = readerBIN.ReadDouble();
            this.Feedback = readerBIN.ReadDouble();
        }
        // ___Methods___
        // overrides
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
