using System;
using System.IO;

namespace LORDETRO
{
    /// <summary>Message sent to report an error that occurred in the server</summary>
    class MessageBRARETEC_Send_ServerError_A : MessageBRARETEC_Send
    {
        /// <summary>Description of the error. No setter available, only readonly</summary>
        public string ErrorDescription { get; private set; }

        /// <summary>Basic constructor receiving message type as all fields derived classes will be determined</summary>
        public MessageBRARETEC_Send_ServerError_A() : base(BRARETEC_MessageType.MSG_BRARETEC_SERVER_ERROR_A)
        {
        }

        /// <summary>Initializes the message with its ID and the error description</summary>
        public void InitializeThis(UInt16 messageID, string errorDescription)
        {
            // Sets the message ID through the base class. Reset clears only the ID and leaves
            // ErrorDescription in place.
            base.Initialize(messageID);
            ErrorDescription = errorDescription;
        }

        /// <summary>
        /// Queries the estimated serialized size in bytes for the send message.
        /// </summary>
        public override int SerializedPayloadLength
        {
            // This must give exactly the number of bytes that PutStringBRARETEC writes, because
            // the header advertises it as the payload length.
            get { return BinaryBuffer.SerializedLength(ErrorDescription); }
        }

        /// <summary>Serialization of specific payload into  a binary object</summary>
        /// <param name="writerBIN">Binary object to add data to</param>
        protected override void SerializePayload(BinaryWriter writerBIN)
        {
            // The same encoding as SerializedLength is used, so the header length and the written
            // bytes agree.
            BinaryBuffer.PutStringBRARETEC(ErrorDescription, writerBIN);
        }

        /// <summary>
        /// Overriden with a more detailed description
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}, Error: {1}", base.ToString(), ErrorDescription);
        }
    }
}
