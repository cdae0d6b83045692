using System;

namespace LORDETRO
{
    /// <summary>Defines basic Message structure and operations for Mensajes messages</summary>
    public abstract class MessageBRARETEC
    {
        /// <summary>Size in bytes of Message header</summary>
        public const int HEADER_LEN = 8;

        /// <summary>Message type identifier</summary>
        public BRARETEC_MessageType MessageTypeID { get; private set; }

        /// <summary>Unique identifier attached to each message sent in a connection</summary>
        public UInt16 MessageID { get; protected set; }
        
        /// <summary>Basic constructor receiving message type as all fields derived classes will be determined</summary>
        /// <param name="messageTypeID">Message Type ID</param>
        protected MessageBRARETEC(BRARETEC_MessageType messageTypeID)
        {
            // The type is fixed per message class at construction. Only MessageID changes between
            // uses.
            MessageTypeID = messageTypeID;
        }
    
        public override string ToString()
        {
            // Gives one-line descriptions for logs. Derived classes append their own fields to
            // this text.
            return string.Format("{0}, Message ID: {1}", MessageTypeID, MessageID);
        }
    }
}
