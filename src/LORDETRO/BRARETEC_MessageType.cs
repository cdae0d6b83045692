/*
 * Assigns the numeric codes that MessageBRARETEC_Send.Serialize writes as the UInt16 type field at
 * the start of each message header, and every value here fits in 16 bits.
 */
namespace LORDETRO
{
    /// <summary>BRARETEC Messages supported. First byte of the message header indicates the message type.</summary>
    public enum BRARETEC_MessageType
    {
        MSG_BRARETEC_SERVER_ERROR_A = 1,
        /// <summary>
        /// Autotune codes start at 1 &lt;&lt; 12 = 4096, and each answer is its query plus one, so
        /// CALCULATEGAINS is 4096/4097 and TEST is 4106/4107.
        /// </summary>
        MSG_AUTOTUNE_CALCULATEGAINS_Q = (1 << 12),
        MSG_AUTOTUNE_CALCULATEGAINS_A = MSG_AUTOTUNE_CALCULATEGAINS_Q + 1,
        MSG_AUTOTUNE_CALCULATEOPENLOOPSTEPRESP_Q = MSG_AUTOTUNE_CALCULATEGAINS_Q + 2,
        MSG_AUTOTUNE_CALCULATEOPENLOOPSTEPRESP_A = MSG_AUTOTUNE_CALCULATEGAINS_Q + 3,
        MSG_AUTOTUNE_CALCULATECLOSEDLOOPRESP_Q = MSG_AUTOTUNE_CALCULATEGAINS_Q + 4,
        MSG_AUTOTUNE_CALCULATECLOSEDLOOPRESP_A = MSG_AUTOTUNE_CALCULATEGAINS_Q + 5,
        MSG_AUTOTUNE_TEST_Q = MSG_AUTOTUNE_CALCULATEGAINS_Q + 10,
        MSG_AUTOTUNE_TEST_A = MSG_AUTOTUNE_CALCULATEGAINS_Q + 11,
        MSG_AUTOTUNE_PROCESSOPENLOOPDATA_Q = MSG_AUTOTUNE_CALCULATEGAINS_Q + 12,
        MSG_AUTOTUNE_PROCESSOPENLOOPDATA_A = MSG_AUTOTUNE_CALCULATEGAINS_Q + 13,
        MSG_AUTOTUNE_ISINITIALIZED_Q = MSG_AUTOTUNE_CALCULATEGAINS_Q + 14,
        MSG_AUTOTUNE_ISINITIALIZED_A = MSG_AUTOTUNE_CALCULATEGAINS_Q + 15,
    }
}
