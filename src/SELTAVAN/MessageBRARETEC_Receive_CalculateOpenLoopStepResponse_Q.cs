/*
 * Handles an open-loop step response request whose payload is a schema code and a transfer
 * function. The reply holds the two outputs of the step response calculation, or a server-error
 * reply if any step throws.
 */
using System;
using System.Threading.Tasks;

using LORDETRO;

namespace SELTAVAN
{
    class MessageBRARETEC_Receive_CalculateOpenLoopStepResponse_Q : MessageBRARETEC_Receive_AutoTuneService
    {
        private const String EVENT_SOURCE = nameof(MessageBRARETEC_Receive_CalculateOpenLoopStepResponse_Q);

        protected override String EventSourceName
        {
            get { return EVENT_SOURCE; }
        }

        private Data_TransferFunction TransferFunction { get; set; }

        public MessageBRARETEC_Receive_CalculateOpenLoopStepResponse_Q()
            : base(BRARETEC_MessageType.MSG_AUTOTUNE_CALCULATEOPENLOOPSTEPRESP_Q)
        {
            // On each request Deserialize replaces the lists inside this one object, so
            // coefficients from an earlier request do not carry over.
            TransferFunction = new Data_TransferFunction();
        }

        /// <param name="readerBIN"></param>
        protected override void DeserializePayload(System.IO.BinaryReader readerBIN)
        {
            // The two-byte schema code precedes the coefficients and must be consumed before them.
            var schema = (SCHEMA_AUTOTUNE)readerBIN.ReadUInt16();
            TransferFunction.Deserialize(schema, readerBIN);
        }

        public override Task<MessageBRARETEC_Send> HandleAsync()
        {
            MessageBRARETEC_Send msgBRARETEC_A;
            try
            {
                msgBRARETEC_A = MessageBRARETEC_Send_AutoTuneService.Factory(BRARETEC_MessageType.MSG_AUTOTUNE_CALCULATEOPENLOOPSTEPRESP_A);
                ((MessageBRARETEC_Send_CalculateOpenLoopStepResponse_A)msgBRARETEC_A).InitializeThis
                (
                    MessageID,
                    MatlabManagerNET.CalculateOpenLoopStepResponse(TransferFunction)
                );
            }
            catch (Exception ex)
            {
                // The error text sent back is fixed, while the full exception detail goes only to
                // the log.
                LogManager.LogErrorAsync(EventSourceName, ExceptionManager.CustomizeException(ex).ErrorMessage("ProcessData error", true));
                msgBRARETEC_A = MessageBRARETEC_Send_AutoTuneService.Factory(BRARETEC_MessageType.MSG_BRARETEC_SERVER_ERROR_A);
                ((MessageBRARETEC_Send_ServerError_A)msgBRARETEC_A).InitializeThis(MessageID, "ProcessData error");
            }
            return Task.FromResult(msgBRARETEC_A);
        }
    }
}
