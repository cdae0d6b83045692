/*
 * Answers whether the MATLAB library instance exists. The request carries no payload, and the
 * reply holds the value of MatlabManagerNET.IsInitialized.
 */
using System;
using System.Threading.Tasks;

using LORDETRO;

namespace SELTAVAN
{
    class MessageBRARETEC_Receive_IsInitialized_Q : MessageBRARETEC_Receive_AutoTuneService
    {
        private const String EVENT_SOURCE = nameof(MessageBRARETEC_Receive_IsInitialized_Q);

        protected override String EventSourceName
        {
            get { return EVENT_SOURCE; }
        }

        /// <summary>
        /// No data object is needed, and DeserializePayload reads nothing.
        /// </summary>
        public MessageBRARETEC_Receive_IsInitialized_Q()
            : base(BRARETEC_MessageType.MSG_AUTOTUNE_ISINITIALIZED_Q)
        {
        }

        /// <param name="readerBIN"></param>
        protected override void DeserializePayload(System.IO.BinaryReader readerBIN)
        {
        }

        public override Task<MessageBRARETEC_Send> HandleAsync()
        {
            MessageBRARETEC_Send msgBRARETEC_A;
            try
            {
                // Reading IsInitialized only checks the static field, so this request never starts
                // the library. A false answer means CreateInstance has not succeeded.
                msgBRARETEC_A = MessageBRARETEC_Send_AutoTuneService.Factory(BRARETEC_MessageType.MSG_AUTOTUNE_ISINITIALIZED_A);
                ((MessageBRARETEC_Send_IsInitialized_A)msgBRARETEC_A).InitializeThis
                (
                    MessageID,
                    MatlabManagerNET.IsInitialized
                );
            }
            catch (Exception ex)
            {
                // The fallback reply uses the same fixed error text as the other handlers.
                LogManager.LogErrorAsync(EventSourceName, ExceptionManager.CustomizeException(ex).ErrorMessage("ProcessData error", true));
                msgBRARETEC_A = MessageBRARETEC_Send_AutoTuneService.Factory(BRARETEC_MessageType.MSG_BRARETEC_SERVER_ERROR_A);
                ((MessageBRARETEC_Send_ServerError_A)msgBRARETEC_A).InitializeThis(MessageID, "ProcessData error");
            }
            return Task.FromResult(msgBRARETEC_A);
        }
    }
}
