/*
 * Defines the input to open-loop processing: time samples of input and output, grouped into lists
 * keyed by a double, plus an order and the loop to tune. OpenLoopDataPoint is a fixed 24-byte
 * record of three doubles. Data_ProcessOpenLoopData_Input writes the order as UInt16 and the entry
 * count as Int32. Then, for each dictionary entry, it writes the key and the point list through
 * BinaryBuffer, and finally the loop selector as UInt16. SerializedSize and Deserialize follow the
 * same layout.
 */
using LORDETRO;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Collections.Generic;


namespace SELTAVAN
{
    internal class OpenLoopDataPoint : ISerializableDataStructure
    {
        // Constructor
        public OpenLoopDataPoint()
        {
            Time = 0;
            InputValue = 0;
            OutputValue = 0;
        }
        public OpenLoopDataPoint(double time, double input, double output)
        {
            Time = time;
            InputValue = input;
            OutputValue = output;
        }

        //___Members___
        public double Time { get; set; }                // [sec]
        public double InputValue { get; set; }          // [A]
        public double OutputValue { get; set; }         // [V]

        // _____ISerialize_____
        public int SerializedSize
        {
            get
            {
                // Three doubles of 8 bytes each.
                return 24;
            }
        }
        public void Serialize(BinaryWriter writerBIN)
        {
            writerBIN.Write(Time);
            writerBIN.Write(InputValue);
            writerBIN.Write(OutputValue);
        }

        public void Deserialize(SCHEMA_AUTOTUNE schema, BinaryReader readerBIN)
        {
            // Same field order as Serialize: time, input, output.
            this.Time = readerBIN.ReadDouble();
            this.InputValue = readerBIN.ReadDouble();
            this.OutputValue = readerBIN.ReadDouble();
        }

        // overrides
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }

    internal class Data_ProcessOpenLoopData_Input : ISerializableDataStructure
    {
        // Constructor
        public Data_ProcessOpenLoopData_Input()
        {
            Order = 0;
            OpenLoopData = new Dictionary<double, List<OpenLoopDataPoint>>();
            LoopTargeted = Enum_LoopTargeted.CurrentAroundVoltage;
        }
        public Data_ProcessOpenLoopData_Input(UInt16 order, Dictionary<double, List<OpenLoopDataPoint>> openLoopData, Enum_LoopTargeted loop)
        {
            Order = order;
            OpenLoopData = openLoopData;
            LoopTargeted = loop;
        }

        // ___Members___
        public UInt16 Order { get; set; }

        /// <summary>
        /// Each key owns a separate list of samples; keys are doubles, so two keys that differ only
        /// slightly are distinct entries.
        /// </summary>
        public Dictionary<double, List<OpenLoopDataPoint>> OpenLoopData { get; set; }

        public Enum_LoopTargeted LoopTargeted { get; set; }


        // _____ISerialize_____
        public int SerializedSize
        {
            get
            {
                // Starts at 4 for the Int32 entry count written before the entries.
                int size = 4;
                foreach (KeyValuePair<double, List<OpenLoopDataPoint>> pair in OpenLoopData)
                {
                    size += 8;             // index is a double
                    size += 4;             // data count (int)
                    if (pair.Value.Count > 0)
                    {
                        // Sized from the first point, since every OpenLoopDataPoint is 24 bytes;
                        // an empty list adds nothing beyond its key and count.
                        size += pair.Value[0].SerializedSize * pair.Value.Count;  // data array
                    }
                }
                // Adds 2 bytes for Order and 2 for LoopTargeted: two entries of 10 points give 4 +
                // 2 × (8 + 4 + 240) = 508, so 512 in total.
                return 2 + size + 2;
            }
        }

        public void Serialize(BinaryWriter writerBIN)
        {
            writerBIN.Write(Order);
            writerBIN.Write(OpenLoopData.Count);
            // Entries are written in the dictionary's enumeration order, and each key is written
            // directly before its own list, so the reader keeps every key paired with its samples.
            foreach (KeyValuePair<double, List<OpenLoopDataPoint>> pair in OpenLoopData)
            {
                writerBIN.Write(pair.Key);
                BinaryBuffer.SerializeList(pair.Value, writerBIN, (writer, value) =>
                {
                    value.Serialize(writer);
                    return;
                });
            }
            // The enum is narrowed to UInt16, so its values must fit in 16 bits.
            writerBIN.Write((UInt16)LoopTargeted);
        }

        public void Deserialize(SCHEMA_AUTOTUNE schema, BinaryReader readerBIN)
        {
            this.Order = readerBIN.ReadUInt16();
            int dictionaryEntries = readerBIN.ReadInt32();
            if (dictionaryEntries > int.MaxValue) throw new Exception("(Deserialize) Dictionary length cannot exceed " + int.MaxValue + ".");
            this.OpenLoopData = new Dictionary<double, List<OpenLoopDataPoint>>();
            for (int entry = 0; entry < dictionaryEntries; entry++)
            {
                double localKey = readerBIN.ReadDouble();
                List<OpenLoopDataPoint> localList = BinaryBuffer.DeserializeStructureList<OpenLoopDataPoint>(schema, readerBIN);
                // Add throws if the stream holds the same key twice, so a stream with duplicate
                // keys fails to load.
                this.OpenLoopData.Add(localKey, localList);
            }
            // The cast accepts any 16-bit value, whether or not it names a defined member.
            this.LoopTargeted = (Enum_LoopTargeted)readerBIN.ReadUInt16();
        }

        // overrides
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
