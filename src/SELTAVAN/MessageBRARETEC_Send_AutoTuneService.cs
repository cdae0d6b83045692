/*
 * Maps a reply message type to the object that will carry the reply. Each reply type has one
 * static instance, and Factory returns that same instance every time. A caller must fill it
 * through InitializeThis with its own message ID before sending. Two replies of the same type in
 * flight share one object. Unknown types are written to the console and thrown.
 */
using System;

using LORDETRO;

namespace SELTAVAN
{
    abstract class MessageBRARETEC_Send_AutoTuneService : MessageBRARETEC_Send
    {
        /// <summary>
        /// Holds the server-error reply that every request handler falls back to, alongside one
        /// instance per auto-tune reply type.
        /// </summary>
        private static readonly MessageBRARETEC_Send_ServerError_A msgA_ServerError = new MessageBRARETEC_Send_ServerError_A();

        private static readonly MessageBRARETEC_Send_ProcessOpenLoopData_A msgA_OpenLoopData = new MessageBRARETEC_Send_ProcessOpenLoopData_A();
        
        private static readonly MessageBRARETEC_Send_Test_A msgA_Test = new MessageBRARETEC_Send_Test_A();

        private static readonly MessageBRARETEC_Send_CalculateClosedLoopResponse_A msgA_ClosedLoopData = new MessageBRARETEC_Send_CalculateClosedLoopResponse_A();

        private static readonly MessageBRARETEC_Send_CalculateGains_A msgA_GainsData = new MessageBRARETEC_Send_CalculateGains_A();

        private static readonly MessageBRARETEC_Send_CalculateOpenLoopStepResponse_A msgA_OpenLoopStepData = new MessageBRARETEC_Send_CalculateOpenLoopStepResponse_A();

        private static readonly MessageBRARETEC_Send_IsInitialized_A msgA_IsInitialized = new MessageBRARETEC_Send_IsInitialized_A();

        private const String EVENT_SOURCE = nameof(MessageBRARETEC_Send_AutoTuneService);

        protected override String EventSourceName
        {
            get { return EVENT_SOURCE; }
        }

        /// <param name="messageTypeID"></param>
        public MessageBRARETEC_Send_AutoTuneService (BRARETEC_MessageType messageTypeID) : base (messageTypeID)
        {
        }

        /// <summary>
        /// returns a correctly initialized message
        /// </summary>
        /// <param name="messageTypeID"></param>
        public static MessageBRARETEC_Send Factory(BRARETEC_MessageType messageTypeID)
        {
            // Each request handler casts the result to the reply class it expects, so every case
            // must return the class matching its type.
            switch (messageTypeID)
            {
                case BRARETEC_MessageType.MSG_BRARETEC_SERVER_ERROR_A:
                    return msgA_ServerError;

                case BRARETEC_MessageType.MSG_AUTOTUNE_TEST_A:
                    return msgA_Test;

                case BRARETEC_MessageType.MSG_AUTOTUNE_PROCESSOPENLOOPDATA_A:
                    return msgA_OpenLoopData;

                case BRARETEC_MessageType.MSG_AUTOTUNE_CALCULATEGAINS_A:
                    return msgA_GainsData;

                case BRARETEC_MessageType.MSG_AUTOTUNE_CALCULATEOPENLOOPSTEPRESP_A:
                    return msgA_OpenLoopStepData;
                
                case BRARETEC_MessageType.MSG_AUTOTUNE_CALCULATECLOSEDLOOPRESP_A:
                    return msgA_ClosedLoopData;

                case BRARETEC_MessageType.MSG_AUTOTUNE_ISINITIALIZED_A:
                    return msgA_IsInitialized;

                default:
                    // The message is written to standard output before the throw, so it appears
                    // even if a caller swallows the exception.
                    Console.WriteLine("\nERROR: {0}\n", $"({EVENT_SOURCE}) Unsupported message type: {messageTypeID}");
                    throw new Exception("Unsupported message type: " + messageTypeID.ToString());
            }
        }
    }
}
