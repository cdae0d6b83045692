/*
 * Handles a gain calculation request whose payload is a schema code followed by a transfer
 * function. The reply carries the two gains computed from it, or a server-error reply if anything
 * throws.
 */
using System;
using System.Threading.Tasks;

using LORDETRO;

namespace SELTAVAN
{
    class MessageBRARETEC_Receive_CalculateGains_Q : MessageBRARETEC_Receive_AutoTuneService
    {
        private const String EVENT_SOURCE = nameof(MessageBRARETEC_Receive_CalculateGains_Q);

        protected override String EventSourceName
        {
            get { return EVENT_SOURCE; }
        }

        private Data_TransferFunction TransferFunction { get; set; }

        public MessageBRARETEC_Receive_CalculateGains_Q()
            : base(BRARETEC_MessageType.MSG_AUTOTUNE_CALCULATEGAINS_Q)
        {
            // Created once and refilled by each payload, since this handler instance is reused for
            // every request of this type.
            TransferFunction = new Data_TransferFunction();
        }

        /// <param name="readerBIN"></param>
        protected override void DeserializePayload(System.IO.BinaryReader readerBIN)
        {
            var schema = (SCHEMA_AUTOTUNE)readerBIN.ReadUInt16();
            TransferFunction.Deserialize(schema, readerBIN);
        }

        public override Task<MessageBRARETEC_Send> HandleAsync()
        {
            MessageBRARETEC_Send msgBRARETEC_A;
            try
            {
                // The library call sits inside the try. A MATLAB failure, or a library that was
                // never created, is therefore reported as a server error rather than thrown to the
                // caller.
                msgBRARETEC_A = MessageBRARETEC_Send_AutoTuneService.Factory(BRARETEC_MessageType.MSG_AUTOTUNE_CALCULATEGAINS_A);
                ((MessageBRARETEC_Send_CalculateGains_A)msgBRARETEC_A).InitializeThis
                (
                    MessageID,
                    MatlabManagerNET.CalculateGains(TransferFunction)
                );
            }
            catch (Exception ex)
            {
                LogManager.LogErrorAsync(EventSourceName, ExceptionManager.CustomizeException(ex).ErrorMessage("ProcessData error", true));
                msgBRARETEC_A = MessageBRARETEC_Send_AutoTuneService.Factory(BRARETEC_MessageType.MSG_BRARETEC_SERVER_ERROR_A);
                ((MessageBRARETEC_Send_ServerError_A)msgBRARETEC_A).InitializeThis(MessageID, "ProcessData error");
            }
            // Nothing here awaits; the reply is returned as an already-completed task.
            return Task.FromResult(msgBRARETEC_A);
        }
    }
}
