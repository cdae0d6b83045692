using System.IO;
using System;

namespace LORDETRO
{
    /// <summary>Defines basic outgoing message structure and operations for Mensajes messages</summary>
    public abstract class MessageBRARETEC_Send : MessageBRARETEC
    {
        const string EVENT_SOURCE = "MessageBRARETEC_Send"; //Parameter is the nameof the class (without namespace)

        /// <summary>
        /// Event source name used for logging
        /// </summary>
        protected virtual string EventSourceName
        {
            get { return EVENT_SOURCE; }
        }

        /// <summary>Basic constructor receiving message type as all fields derived classes will be determined</summary>
        /// <param name="messageTypeID">Message Type ID</param>
        protected MessageBRARETEC_Send(BRARETEC_MessageType messageTypeID) : base(messageTypeID)
        {
        }

        /// <summary>Instantiate and initializes the class by replacing throughput member with a send connection specific version</summary>
        public virtual void Initialize(UInt16 messageID)
        {
            MessageID = messageID;
        }

        /// <summary>
        /// Resets the message initialization
        /// </summary>
        public virtual void Reset()
        {
            MessageID = 0;
        }

        /// <summary>
        /// Queries the estimated mesage packet size based on type, schema and some estimation of dynamic vars in derived classes.
        /// </summary>
        public abstract int SerializedPayloadLength { get; }

        /// <summary>Serialization of the send message into a binary object </summary>
        /// <param name="writerBIN">Binary object to add data to</param>
        /// <param name="fixedBufferSize">Used for limit size (Modbus queries are limited to 255 bytes). Zero means unused</param>
        /// <remarks>If length is beyond buffer, an exception is raised</remarks>
        public void Serialize(BinaryWriter writerBIN, int fixedBufferSize)
        {
            // This is computed once and used both for the buffer check and for the length field.
            // SerializePayload must then write exactly this many bytes.
            int payloadSizeInBytes = SerializedPayloadLength; // >0 if Send message contains a payload

            // The limit covers header plus payload. For example, with a 255-byte buffer the
            // payload can be at most 247 bytes. A fixedBufferSize of 0 or less disables the check.
            if (fixedBufferSize > 0 && HEADER_LEN + payloadSizeInBytes > fixedBufferSize)
                throw new Exception(string.Format("Message {0} cannot be sent because the payload size {1} exceeds the buffer size {2}",
                    MessageTypeID, payloadSizeInBytes, fixedBufferSize));

            //Message header (type, messageID and payload length)
            writerBIN.Write((UInt16)MessageTypeID);
            // The header is 8 bytes: the type as a UInt16 (2 bytes), the message ID as a UInt16 (2
            // bytes) and the payload length as an Int32 (4 bytes). This matches HEADER_LEN.
            writerBIN.Write(this.MessageID);

            if (payloadSizeInBytes > 0)
            {
                // The Int32 overload of Write is used here, so the length field takes 4 bytes.
                writerBIN.Write(payloadSizeInBytes);
                SerializePayload(writerBIN);
            }
            else
                writerBIN.Write((Int32)0);
        }

        /// <summary>Serialization of send message specific payload into  a binary object</summary>
        /// <param name="writerBIN">Binary object to add data to</param>
        protected abstract void SerializePayload(BinaryWriter writerBIN);
    }
}
