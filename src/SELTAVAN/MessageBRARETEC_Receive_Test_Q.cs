/*
 * Answers a test request whose payload is a schema code followed by a string. The reply is a test
 * answer holding the fixed text World, whatever string was sent.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using LORDETRO;

namespace SELTAVAN
{
    class MessageBRARETEC_Receive_Test_Q : MessageBRARETEC_Receive_AutoTuneService
    {
        private const String EVENT_SOURCE = nameof(MessageBRARETEC_Receive_Test_Q);

        protected override String EventSourceName
        {
            get { return EVENT_SOURCE; }
        }

        private string Message { get; set; }

        public MessageBRARETEC_Receive_Test_Q()
            : base(BRARETEC_MessageType.MSG_AUTOTUNE_TEST_Q)
        {
        }

        /// <param name="readerBIN"></param>
        protected override void DeserializePayload(System.IO.BinaryReader readerBIN)
        {
            // The two-byte schema code is read and discarded so the reader is positioned at the
            // string.
            readerBIN.ReadUInt16();
            Message = BinaryBuffer.GetStringAMCASCII(readerBIN);
        }
        
        public override Task<MessageBRARETEC_Send> HandleAsync()
        {
            MessageBRARETEC_Send msgBRARETEC_A;
            try
            {
                // This path never touches the MATLAB library, so it answers even before
                // CreateInstance has run.
                msgBRARETEC_A = MessageBRARETEC_Send_AutoTuneService.Factory(BRARETEC_MessageType.MSG_AUTOTUNE_TEST_A);
                ((MessageBRARETEC_Send_Test_A)msgBRARETEC_A).InitializeThis
                (
                    MessageID,
                    "World"
                );
            }
            catch (Exception ex)
            {
                // Errors here can only come from building the reply, and they get the same
                // server-error message as the other handlers.
                LogManager.LogErrorAsync(EventSourceName, ExceptionManager.CustomizeException(ex).ErrorMessage("ProcessData error", true));
                msgBRARETEC_A = MessageBRARETEC_Send_AutoTuneService.Factory(BRARETEC_MessageType.MSG_BRARETEC_SERVER_ERROR_A);
                ((MessageBRARETEC_Send_ServerError_A)msgBRARETEC_A).InitializeThis(MessageID, "ProcessData error");
            }
            return Task.FromResult(msgBRARETEC_A);
        }
    }
}
