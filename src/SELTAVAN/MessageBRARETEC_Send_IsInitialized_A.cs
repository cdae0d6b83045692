/*
 * Reply message that reports a flag: after InitializeThis sets the message ID and value,
 * SerializePayload writes the UInt16 schema version and then the flag as a UInt16, 1 for true and
 * 0 for false.
 */
using System.IO;

using LORDETRO;
using System;

namespace SELTAVAN
{
    class MessageBRARETEC_Send_IsInitialized_A : MessageBRARETEC_Send_AutoTuneService
    {
        private const string EVENT_SOURCE = nameof(MessageBRARETEC_Send_IsInitialized_A);

        protected override string EventSourceName => EVENT_SOURCE;

        bool isInitialized { get; set; }        

        public MessageBRARETEC_Send_IsInitialized_A()
            : base(BRARETEC_MessageType.MSG_AUTOTUNE_ISINITIALIZED_A)
        { }

        public void InitializeThis(UInt16 messageID, bool isInitialized)
        {
            base.Initialize(messageID);
            this.isInitialized = isInitialized;
        }

        public override int SerializedPayloadLength
        {
            get
            {
                // Two bytes of schema plus two bytes for the flag; PipeServer sends exactly
                // HEADER_LEN plus this count.
                return 2 + 2;
            }
        }

        protected override void SerializePayload(BinaryWriter writerBIN)
        {
            writerBIN.Write((UInt16)SCHEMA_AUTOTUNE.SCHEMA_LATEST);
            writerBIN.Write((UInt16)(isInitialized? 1 : 0));
        }
    }
}
