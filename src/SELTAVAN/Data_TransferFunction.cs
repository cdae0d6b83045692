/*
 * Holds a transfer function as two lists of doubles, numerators then denominators, and converts it
 * between MATLAB arrays, a binary stream and indented JSON. Only the MWArray constructor checks
 * that the two lists have equal length. SerializedSize has to match what Serialize writes, and
 * Deserialize must read the lists in the order Serialize writes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathWorks.MATLAB.NET.Arrays;

using Newtonsoft.Json;

using LORDETRO;

namespace SELTAVAN
{
    class Data_TransferFunction : ISerializableDataStructure
    {
        public Data_TransferFunction()
        {
            Numerators = new List<double>();
            Denominators = new List<double>();
        }

        /// <param name="numerators"></param>
        /// <param name="denominators"></param>
        public Data_TransferFunction
        (
            List<double> numerators,
            List<double> denominators
        )
        {
            Numerators = numerators;
            Denominators = denominators;
        }

        /// <param name="mwNumD"></param>
        /// <param name="mwDenD"></param>
        public Data_TransferFunction
        (
            MWArray mwNumD,
            MWArray mwDenD
        )
        {
            // Each MATLAB array is flattened to a vector of its real parts, so a 1×N or N×1 result
            // becomes N coefficients.
            Numerators = new List<double>((double[])((MWNumericArray)mwNumD).ToVector(MWArrayComponent.Real));
            Denominators = new List<double>((double[])((MWNumericArray)mwDenD).ToVector(MWArrayComponent.Real));

            if (Numerators.Count != Denominators.Count)
            {
                throw new ExceptionBRARETEC("Array Size mismatch Numerators.Count != Denominators.Count");
            }
        }

        public List<double> Numerators { get; set; }

        public List<double> Denominators { get; set; }

        public int SerializedSize
        {
            get
            {
                // Each list costs a 4-byte count plus 8 bytes per coefficient; for 2 numerators
                // and 3 denominators that is 4 + 16 + 4 + 24 = 48 bytes.
                int serializedSize = sizeof(UInt32);
                serializedSize += Numerators.Count * sizeof(double);

                serializedSize += sizeof(UInt32);
                serializedSize += Denominators.Count * sizeof(double);

                return serializedSize;
            }
        }

        /// <param name="writerBIN"></param>
        public void Serialize(System.IO.BinaryWriter writerBIN)
        {
            // Numerators are written before denominators, the order in which Deserialize reads
            // them back.
            BinaryBuffer.SerializeList<double>(Numerators, writerBIN, (writer, value) => 
            {
                writer.Write(value);
            });
            BinaryBuffer.SerializeList<double>(Denominators, writerBIN, (writer, value) => 
            {
                writer.Write(value);
            });
        }

        /// <param name="schema"></param>
        /// <param name="readerBIN"></param>
        public void Deserialize(SCHEMA_AUTOTUNE schema, System.IO.BinaryReader readerBIN)
        {
            // Assigns fresh lists rather than filling the existing ones, so a list reference taken
            // before the call keeps the old values.
            Numerators = BinaryBuffer.DeserializeSimpleList<double>(readerBIN, (reader) => 
            {
                return reader.ReadDouble();
            });
            Denominators = BinaryBuffer.DeserializeSimpleList<double>(readerBIN, (reader) => 
            {
                return reader.ReadDouble();
            });
        }

        public override string ToString()
        {
            // Newtonsoft serializes every public readable property, so the text also includes
            // SerializedSize.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
