/*
 * Reply message carrying a text string, written as the UInt16 schema version followed by the
 * string in PutStringAMCASCII form.
 */
using System.IO;

using LORDETRO;
using System;

namespace SELTAVAN
{
    class MessageBRARETEC_Send_Test_A : MessageBRARETEC_Send_AutoTuneService
    {
        private const string EVENT_SOURCE = nameof(MessageBRARETEC_Send_Test_A);

        protected override string EventSourceName => EVENT_SOURCE;


        private string message { get; set; }        

        public MessageBRARETEC_Send_Test_A()
            : base(BRARETEC_MessageType.MSG_AUTOTUNE_TEST_A)
        { }

        public void InitializeThis(UInt16 messageID, string msg)
        {
            base.Initialize(messageID);
            this.message = msg;
        }

        public override int SerializedPayloadLength
        {
            get
            {
                // 2 bytes of schema, 4 for the Int32 prefix from PutStringAMCASCII, then
                // message.Length for the body, so "hi" gives 8; message must be set through
                // InitializeThis first.
                return 2 + 4 + message.Length;
            }
        }

        protected override void SerializePayload(BinaryWriter writerBIN)
        {
            writerBIN.Write((UInt16)SCHEMA_AUTOTUNE.SCHEMA_LATEST);
            BinaryBuffer.PutStringAMCASCII(message, writerBIN);
        }
    }
}
