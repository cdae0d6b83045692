/*
 * Carries three controller gains, Kp, Ki and Kd, and moves them through a binary stream as three
 * consecutive 8-byte doubles. SerializedSize reports the fixed 24 bytes, and ToString gives
 * indented JSON.
 */
using LORDETRO;
using Newtonsoft.Json;
using System.IO;

namespace SELTAVAN
{
    internal class Data_CalculatedGains : ISerializableDataStructure
    {
        // Constructor
        public Data_CalculatedGains()
        {
            Kp = 0.0;
            Ki = 0.0;
            Kd = 0.0;
        }

        public Data_CalculatedGains(double kp, double ki, double kd)
        {
            Kp = kp;
            Ki = ki;
            Kd = kd;
        }

        // ___Members___

        public double Kp { get; set; }
        public double Ki { get; set; }
        public double Kd { get; set; }


        // _____ISerialize_____
        public int SerializedSize
        {
            get
            {
                // 3 doubles × 8 bytes; this must change if a field is added to Serialize.
                return 24;
            }
        }

        public void Serialize(BinaryWriter writerBIN)
        {
            writerBIN.Write(Kp);
            writerBIN.Write(Ki);
            writerBIN.Write(Kd);
        }

        public void Deserialize(SCHEMA_AUTOTUNE schema, BinaryReader readerBIN)
        {
            // Field order must match Serialize: Kp, Ki, then Kd.
            this.Kp = readerBIN.ReadDouble();
            this.Ki = readerBIN.ReadDouble();
            this.Kd = readerBIN.ReadDouble();
        }

        // overrides
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
