/*
 * Reply message carrying closed-loop Bode plot data; InitializeThis sets the message ID and data,
 * and SerializePayload writes the UInt16 schema version followed by that data.
 */
using System.IO;

using LORDETRO;
using System;

namespace SELTAVAN
{
    class MessageBRARETEC_Send_CalculateClosedLoopResponse_A : MessageBRARETEC_Send_AutoTuneService
    {
        private const string EVENT_SOURCE = nameof(MessageBRARETEC_Send_CalculateClosedLoopResponse_A);

        protected override string EventSourceName => EVENT_SOURCE;

        Data_ClosedLoopBodePlotData BodePlotData { get; set; }        

        public MessageBRARETEC_Send_CalculateClosedLoopResponse_A()
            : base(BRARETEC_MessageType.MSG_AUTOTUNE_CALCULATECLOSEDLOOPRESP_A)
        { }

        public void InitializeThis(UInt16 messageID, Data_ClosedLoopBodePlotData data)
        {
            base.Initialize(messageID);
            BodePlotData = data;
        }

        public override int SerializedPayloadLength
        {
            get
            {
                // 2 bytes for the schema version plus the data's size; PipeServer sends exactly
                // HEADER_LEN plus this value, and BodePlotData must be set by InitializeThis
                // first.
                return 2 + BodePlotData.SerializedSize;
            }
        }

        protected override void SerializePayload(BinaryWriter writerBIN)
        {
            writerBIN.Write((UInt16)SCHEMA_AUTOTUNE.SCHEMA_LATEST);
            BodePlotData.Serialize(writerBIN);
        }
    }
}
