using System.IO;
using System;
using System.Threading.Tasks;

namespace LORDETRO
{
    /// <summary>Defines basic incoming message structure and operations for Mensajes messages</summary>
    public abstract class MessageBRARETEC_Receive : MessageBRARETEC
    {
        const string EVENT_SOURCE = "MessageBRARETEC_Receive"; //Parameter is the nameof the class (without namespace)

        /// <summary>Async response to the message sent by the local server to the remote server</summary>
        /// <returns>The calculated response message, if any, or null otherwise</returns>
        public abstract Task<MessageBRARETEC_Send> HandleAsync();

        /// <summary>Instantiate and initializes the class by replacing throughput member with a receive connection specific version and setting schema</summary>
        /// <param name="readerBIN">Binary stream with data received</param>
        protected abstract void DeserializePayload(BinaryReader readerBIN);

        /// <summary>
        /// Event source name used for logging
        /// </summary>
        protected virtual string EventSourceName
        {
            get { return EVENT_SOURCE; }
        }

        /// <summary>Basic constructor receiving message type as all fields derived classes will be determined</summary>
        /// <param name="messageTypeID">Message Type ID</param>
        protected MessageBRARETEC_Receive(BRARETEC_MessageType messageTypeID) : base(messageTypeID)
        {
        }

        /// <summary>Instantiate and initializes the class by replacing throughput member with a receive connection specific version</summary>
        /// <param name="readerBIN">Binary stream with data received</param>
        public virtual void Initialize(UInt16 messageID, BinaryReader readerBIN, UInt32 payloadLength)
        {
            // The ID is assigned before any validation, so it is already known if parsing throws.
            MessageID = messageID;

            // The stream must hold the 8-byte header plus the whole payload. For example,
            // payloadLength 20 needs at least 28 bytes, otherwise the message is rejected as
            // corrupted.
            if (readerBIN.BaseStream.Length < (HEADER_LEN + payloadLength))
                throw new Exception(string.Format("Message corrupted: Received {0} bytes, Expected {1} bytes", readerBIN.BaseStream.Length, HEADER_LEN + payloadLength));

            // With a zero payload, DeserializePayload is never called, so derived fields keep
            // whatever values they had.
            if (payloadLength > 0)
            {
                try
                {
                    DeserializePayload(readerBIN);
                }
                finally
                {
                    //Message may not be fully consumed when parsing validations abort the parsing before finishing reading. 
                    //Check if there are still pending data for the message and adjust the reader position previously advanced by the header and payload length in bytes to indicate machine status.
                    //Otherwise, the following messages in the same chunk or Transmission Unit will be corrupted.
                    if (readerBIN.BaseStream.Position < HEADER_LEN + payloadLength)
                        readerBIN.BaseStream.Position = HEADER_LEN + payloadLength;
                }
            }
        }

        /// <summary>
        /// Resets the message initialization
        /// </summary>
        public virtual void Reset()
        {
            // Lets a pooled instance be reused. Derived classes override this to clear their own
            // fields too.
            MessageID = 0;
        }
    }
}
