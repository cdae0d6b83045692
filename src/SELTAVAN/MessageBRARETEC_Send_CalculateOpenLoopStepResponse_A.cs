/*
 * Reply message carrying step-response data; InitializeThis must run first to set the message ID
 * and StepResponse, which SerializePayload writes after a UInt16 schema version.
 */
using System.IO;

using LORDETRO;
using System;

namespace SELTAVAN
{
    class MessageBRARETEC_Send_CalculateOpenLoopStepResponse_A : MessageBRARETEC_Send_AutoTuneService
    {
        private const string EVENT_SOURCE = nameof(MessageBRARETEC_Send_CalculateOpenLoopStepResponse_A);

        protected override string EventSourceName => EVENT_SOURCE;

        Data_StepResponseData StepResponse { get; set; }        

        public MessageBRARETEC_Send_CalculateOpenLoopStepResponse_A()
            : base(BRARETEC_MessageType.MSG_AUTOTUNE_CALCULATEOPENLOOPSTEPRESP_A)
        { }

        public void InitializeThis(UInt16 messageID, Data_StepResponseData data)
        {
            base.Initialize(messageID);
            StepResponse = data;
        }

        public override int SerializedPayloadLength
        {
            get
            {
                // Two bytes for the schema version plus the data's own size; PipeServer writes
                // HEADER_LEN plus this many bytes, so it must match SerializePayload exactly.
                return 2 + StepResponse.SerializedSize;
            }
        }

        protected override void SerializePayload(BinaryWriter writerBIN)
        {
            writerBIN.Write((UInt16)SCHEMA_AUTOTUNE.SCHEMA_LATEST);
            StepResponse.Serialize(writerBIN);
        }
    }
}
