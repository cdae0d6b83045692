using System.IO;

namespace LORDETRO
{
    /// <summary>Common interface for all objecs that may need to be serialized to database and/or exchanged in messages</summary>
    public interface ISerializableDataStructure
    {
        /// <summary>The exact length in bytes for the serialization of a data tipe while in transit. Used for tests only.</summary>
        int SerializedSize { get; }

        /// <summary>Serializes a data structure to a preallocated binary object </summary>
        /// <param name="writerBIN">Binary object to add data to, provided ProtocolConfig has been called with the schema supported by the client or database server</param>
        void Serialize(BinaryWriter writerBIN);

        /// <summary>Deserializes a binary object with data received from a client or past from database client into a preinstantiated data structure</summary>
        /// <param name="schema">Inmediate previous schema that may have been serialized</param>
        /// <param name="readerBIN">Binary object to parse data from</param>
        void Deserialize(SCHEMA_AUTOTUNE schema, BinaryReader readerBIN);
    }
}
