/*
 * Writes and reads length-prefixed lists and strings on BinaryWriter/BinaryReader, and renders
 * byte ranges as hex text for logs. A list is an Int32 count followed by the elements, each
 * handled by a caller-supplied delegate or by the element's own Deserialize. Strings have two
 * forms: an Int32 byte count plus ASCII bytes, or an Int16 byte count plus UTF-16 bytes, whose
 * size SerializedLength computes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LORDETRO
{
    public static class BinaryBuffer
    {
        #region Comonly used methods

        /// <summary>
        /// Items follow the Int32 count with no separators, so f_Serialize must write exactly what
        /// the reading delegate later consumes.
        /// </summary>
        public static void SerializeList<T>(List<T> serializableList, BinaryWriter writerBIN, Action<BinaryWriter, T> f_Serialize)
        {                        
            writerBIN.Write(serializableList.Count);
            foreach (T obj in serializableList)
            {
                f_Serialize(writerBIN, obj);
            }
        }

        /// <summary>
        /// Reads the count that SerializeList wrote and calls f_Deserialize that many times; a
        /// count of 0 gives an empty list, and a negative count throws.
        /// </summary>
        public static List<T> DeserializeSimpleList<T>(BinaryReader readerBIN, Func<BinaryReader, T> f_Deserialize) where T : new()
        {
            // depending on T structure, readerBIN.Length can be < count * serializedLength
            int count = readerBIN.ReadInt32();
            // when count is 0, doesn't throw
            if (count < 0)
            {
                throw new Exception("(DeserializeList) List length must be positive.");
            }            
            List<T> deserializableList = new List<T>();

            for (int n = 0; n < count; n++)
            {
                deserializableList.Add(f_Deserialize(readerBIN));
            }
            return deserializableList;
        }

        /// <summary>
        /// Same count rule as DeserializeSimpleList, but each element is made with new T() and
        /// reads itself through Deserialize, and every element gets the same schema.
        /// </summary>
        public static List<T> DeserializeStructureList<T>(SCHEMA_AUTOTUNE schema, BinaryReader readerBIN) where T: ISerializableDataStructure, new()
        {
            // depending on T structure, readerBIN.Length can be < count * serializedLength
            int count = readerBIN.ReadInt32();
            // when count is 0, doesn't throw
            if (count < 0)
            {
                throw new Exception("(DeserializeList) List length must be positive.");
            }

            List<T> deserializableList = new List<T>();
            for (int n = 0; n < count; n++)
            {
                T obj = new T();
                obj.Deserialize(schema, readerBIN);
                deserializableList.Insert(n, obj);
            }
            return deserializableList;
        }

        /// <summary>
        /// An empty string writes only a zero Int32 prefix; a null string is not mapped to zero
        /// length as in PutStringBRARETEC, since Encoding.GetBytes throws on null.
        /// </summary>
        public static void PutStringAMCASCII(string sValue, BinaryWriter writerBIN)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(sValue);
            if (bytes.Length > int.MaxValue)
            {
                throw new Exception("(PutStringBRARETEC) String length cannot exceed " + int.MaxValue.ToString() + ". Received: " + bytes.Length.ToString());
            }            
            writerBIN.Write(bytes.Length);
            if (bytes.Length != 0)
            {
                writerBIN.Write(bytes);
            }
        }

        public static void PutStringBRARETEC(string sValue, BinaryWriter writerBIN)
        {
            // The prefix counts bytes, not characters: "AB" encodes to 41 00 42 00, so the prefix
            // is 4 and six bytes are written in all; null writes only a zero prefix.
            int byteCount = (sValue != null) ? Encoding.Unicode.GetByteCount(sValue) : 0;
            if (byteCount > Int16.MaxValue)
            {
                throw new Exception("(PutStringBRARETEC) String length cannot exceed " + Int16.MaxValue.ToString() + ". Received: " + byteCount.ToString());
            }
            writerBIN.Write((Int16)byteCount);            
            if (byteCount > 0)
            {
                writerBIN.Write(Encoding.Unicode.GetBytes(sValue));
            }
        }

        /// <summary>
        /// expectedLength is checked against the byte-count prefix, not the character count, and a
        /// mismatch throws before the body is read; a zero prefix, including one written for null,
        /// returns string.Empty.
        /// </summary>
        public static string GetStringBRARETEC(BinaryReader readerBIN, int? expectedLength = null)
        {
            Int16 len = readerBIN.ReadInt16();
            if (expectedLength != null && len != expectedLength)
            {
                throw new Exception("Invalid string: Received length " + len.ToString() + " doesn't match expected " + expectedLength.ToString());
            }
            if ((0 > len) || (len > Int16.MaxValue))
            {
                throw new Exception("(GetStringBRARETEC) String length cannot exceed " + Int16.MaxValue.ToString() + ". Received: " + len.ToString());
            }
            return (len > 0) ? Encoding.Unicode.GetString(readerBIN.ReadBytes(len)) : string.Empty;
        }

        public static string GetStringAMCASCII(BinaryReader readerBIN)
        {
            int len = readerBIN.ReadInt32();
            if ((0 > len) || (len > int.MaxValue))
            {
                throw new Exception("(GetStringBRARETEC) String length cannot exceed " + int.MaxValue.ToString() + ". Received: " + len.ToString());
            }
            return (len > 0) ? Encoding.ASCII.GetString(readerBIN.ReadBytes(len)) : string.Empty;
        }

        /// <summary>
        /// Must agree with PutStringBRARETEC: 2 prefix bytes plus the UTF-16 byte count, so null
        /// gives 2 and "AB" gives 6.
        /// </summary>
        public static int SerializedLength(string sValue)
        {
            return (sValue == null) ? 2 : 2 + Encoding.Unicode.GetByteCount(sValue);
        }
        #endregion
        #region Diagnostic buffer logging
        public static string BufferToString(byte[] buffer)
        {
            return BufferToString(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Produces "count : { XX ... }", for example bytes 0A FF give "2 : { 0A FF }"; a count
        /// below 1 returns an empty string, and a range outside the buffer surfaces as the wrapped
        /// Exception below.
        /// </summary>
        public static string BufferToString(byte[] buffer, int offset, int count)
        {
            if (count < 1) { return string.Empty; }
            StringBuilder bufferContent = new StringBuilder(2 * count);
            bufferContent.AppendFormat("{0} : {{", count);

            MemoryStream streamBuffer = null;
            try
            {
                streamBuffer = new MemoryStream(buffer, offset, count);
                while (true)
                {
                    int value = streamBuffer.ReadByte();
                    if (value < 0) { break; }
                    bufferContent.AppendFormat(" {0:X02}", value);
                }
            }
            catch (Exception bufferExc)
            {
                throw new Exception("Buffer content deserialization error", bufferExc);
            }
            finally
            {
                if (streamBuffer != null) { streamBuffer.Dispose(); }
            }
            bufferContent.Append(" }");
            return bufferContent.ToString();
        }
        #endregion
    }
}
