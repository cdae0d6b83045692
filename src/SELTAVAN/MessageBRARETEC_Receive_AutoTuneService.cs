/*
 * Turns a received binary frame into a request handler object. The header is read from the start
 * of the stream, and its type selects a handler. That handler is then initialized with the message
 * ID, the reader and the payload length. There is one static handler per request type, and Factory
 * hands out the same object for every frame of that type. An unknown type throws before any
 * handler is touched.
 */
using System;

using LORDETRO;

namespace SELTAVAN
{
    abstract class MessageBRARETEC_Receive_AutoTuneService : MessageBRARETEC_Receive
    {
        /// <summary>
        /// These static handler instances are shared by all calls to Factory. A handler returned
        /// for one frame is the same object returned for the next frame of that type.
        /// </summary>
        private static readonly MessageBRARETEC_Receive_ProcessOpenLoopData_Q msgQ_OpenLoopData = new MessageBRARETEC_Receive_ProcessOpenLoopData_Q();

        private static readonly MessageBRARETEC_Receive_CalculateClosedLoopResponse_Q msgQ_ClosedLoopData = new MessageBRARETEC_Receive_CalculateClosedLoopResponse_Q();

        private static readonly MessageBRARETEC_Receive_CalculateGains_Q msgQ_GainsData = new MessageBRARETEC_Receive_CalculateGains_Q();

        private static readonly MessageBRARETEC_Receive_CalculateOpenLoopStepResponse_Q msgQ_OpenLoopStepData = new MessageBRARETEC_Receive_CalculateOpenLoopStepResponse_Q();

        private static readonly MessageBRARETEC_Receive_Test_Q msgQ_Test = new MessageBRARETEC_Receive_Test_Q();

        private static readonly MessageBRARETEC_Receive_IsInitialized_Q msgQ_IsInitialized = new MessageBRARETEC_Receive_IsInitialized_Q();

        private const String EVENT_SOURCE = nameof(MessageBRARETEC_Receive_AutoTuneService);

        protected override String EventSourceName
        {
            get { return EVENT_SOURCE; }
        }

        /// <param name="messageTypeID"></param>
        public MessageBRARETEC_Receive_AutoTuneService(BRARETEC_MessageType messageTypeID) : base(messageTypeID)
        {
        }

        /// <param name="readerBIN"></param>
        public static MessageBRARETEC_Receive Factory(System.IO.BinaryReader readerBIN)
        {
            // The header must be parsed first, because its type decides which handler deals with
            // the payload.
            ParseHeader(readerBIN, out BRARETEC_MessageType messageTypeID, out ushort messageID, out uint payloadLength);

            MessageBRARETEC_Receive_AutoTuneService msg;

            switch (messageTypeID)
            {
                case BRARETEC_MessageType.MSG_AUTOTUNE_TEST_Q:
                    msg = msgQ_Test;
                    break;

                case BRARETEC_MessageType.MSG_AUTOTUNE_PROCESSOPENLOOPDATA_Q:
                    msg = msgQ_OpenLoopData;
                    break;

                case BRARETEC_MessageType.MSG_AUTOTUNE_CALCULATEGAINS_Q:
                    msg = msgQ_GainsData;
                    break;
                
                case BRARETEC_MessageType.MSG_AUTOTUNE_CALCULATEOPENLOOPSTEPRESP_Q:
                    msg = msgQ_OpenLoopStepData;
                    break;

                case BRARETEC_MessageType.MSG_AUTOTUNE_CALCULATECLOSEDLOOPRESP_Q:
                    msg = msgQ_ClosedLoopData;
                    break;

                case BRARETEC_MessageType.MSG_AUTOTUNE_ISINITIALIZED_Q:
                    msg = msgQ_IsInitialized;
                    break;

                default:
                    // The type is shown in unpadded hexadecimal, so type 0x0102 appears as 0x102.
                    throw new Exception("Received unsupported message type: 0x" + ((UInt16)messageTypeID).ToString("X"));
            }

            msg.Initialize(messageID, readerBIN, payloadLength);

            return msg;
        }

        /// <param name="readerBIN"></param>
        /// <param name="messageTypeID"></param>
        /// <param name="messageID"></param>
        /// <param name="payloadLength"></param>
        private static void ParseHeader(System.IO.BinaryReader readerBIN, out BRARETEC_MessageType messageTypeID, out UInt16 messageID, out UInt32 payloadLength)
        {
            // Frames shorter than the header size are refused before anything is read. The check
            // uses the total stream length, so the stream must support Length.
            if (readerBIN.BaseStream.Length < HEADER_LEN)
            {
                throw new Exception($"Message corrupted: Received {readerBIN.BaseStream.Length} bytes");
            }

            //Parse MessageTypeID
            readerBIN.BaseStream.Position = 0;
            // The position is reset to 0 first, so the header is read from the start of the stream
            // wherever the reader stood. The header is 2 bytes of type, 2 bytes of message ID and
            // 4 bytes of payload length, in BinaryReader's little-endian order.
            messageTypeID = (BRARETEC_MessageType)readerBIN.ReadUInt16();

            //Parse MessageID
            messageID = readerBIN.ReadUInt16();

            //Parse PayloadLength
            payloadLength = readerBIN.ReadUInt32();
        }
    }
}
