/*
 * Holds one point of a frequency response (frequency, magnitude and phase) and writes it to or
 * reads it from a binary stream as three 8-byte doubles in that fixed order; ToString renders it
 * as indented JSON.
 */
using LORDETRO;
using Newtonsoft.Json;
using System.IO;

namespace SELTAVAN
{
    internal class Data_BodePlotPoint : ISerializableDataStructure
    {
        // Constructor
        public Data_BodePlotPoint()
        {
            Frequency = 0.0;
            Magnitude = 0.0;
            Phase = 0.0;
        }
        public Data_BodePlotPoint(double freq, double mag, double phase)
        {
            Frequency = freq;
            Magnitude = mag;
            Phase = phase;
        }


        // ___Members___
        public double Frequency { get; set; }
        public double Magnitude { get; set; }
        public double Phase     { get; set; }

        // _____ISerialize_____
        public int SerializedSize
        {
            get
            {
                // Three doubles at 8 bytes each, 3 × 8 = 24, matching what Serialize writes.
                return 24;
            }
        }

        public void Serialize(BinaryWriter writerBIN)
        {
            writerBIN.Write(Frequency);
            writerBIN.Write(Magnitude);
            writerBIN.Write(Phase);
        }

        public void Deserialize(SCHEMA_AUTOTUNE schema, BinaryReader readerBIN)
        {
            // Reads in the same order that Serialize writes; changing one order without the other
            // swaps fields.
            this.Frequency = readerBIN.ReadDouble();
            this.Magnitude = readerBIN.ReadDouble();
            this.Phase = readerBIN.ReadDouble();
        }

        // overrides
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
