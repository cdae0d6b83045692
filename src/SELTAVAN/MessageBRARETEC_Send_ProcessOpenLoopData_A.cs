/*
 * Reply message carrying open-loop processing output: InitializeThis stores the message ID and the
 * output, and SerializePayload writes a UInt16 schema version ahead of it.
 */
using System.IO;

using LORDETRO;
using System;

namespace SELTAVAN
{
    class MessageBRARETEC_Send_ProcessOpenLoopData_A : MessageBRARETEC_Send_AutoTuneService
    {
        private const string EVENT_SOURCE = nameof(MessageBRARETEC_Send_ProcessOpenLoopData_A);

        protected override string EventSourceName => EVENT_SOURCE;

        Data_ProcessOpenLoopData_Output ProcessOpenLoopData_Output { get; set; }        

        public MessageBRARETEC_Send_ProcessOpenLoopData_A()
            : base(BRARETEC_MessageType.MSG_AUTOTUNE_PROCESSOPENLOOPDATA_A)
        { }

        public void InitializeThis(UInt16 messageID, Data_ProcessOpenLoopData_Output data)
        {
            base.Initialize(messageID);
            ProcessOpenLoopData_Output = data;
        }

        public override int SerializedPayloadLength
        {
            get
            {
                // The 2 covers the schema version; PipeServer sends HEADER_LEN plus this value, so
                // it must match the bytes SerializePayload writes, and the property fails while
                // ProcessOpenLoopData_Output is still unset.
                return 2 + ProcessOpenLoopData_Output.SerializedSize;
            }
        }

        protected override void SerializePayload(BinaryWriter writerBIN)
        {
            writerBIN.Write((UInt16)SCHEMA_AUTOTUNE.SCHEMA_LATEST);
            ProcessOpenLoopData_Output.Serialize(writerBIN);
        }
    }
}
