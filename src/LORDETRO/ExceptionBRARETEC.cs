using System;

namespace LORDETRO
{
    /// <summary>Base exception for LORDETRO exceptions</summary>
    public class ExceptionBRARETEC : Exception
    {
        /// <summary>Original stack trace for wrapped exceptions</summary>
        string OriginalStackTrace { get; set; }
    
        /// <summary>
        /// ExceptionBRARETEC constructor receiving an existing exception to wrap
        /// </summary>
        /// <param name="e">Exception to wrap</param>
        public ExceptionBRARETEC(Exception e) : base(e.Message, e.InnerException)
        {
            // When the wrapped exception carries an "OriginalStackTrace" entry in Data, that trace
            // is kept. A flattened AggregateException has no trace of its own, so
            // CustomizeException stores the caller's trace there first. Otherwise the wrapped
            // exception's own trace is used.
            if (e.Data != null && e.Data.Contains("OriginalStackTrace"))
                OriginalStackTrace = e.Data["OriginalStackTrace"] as string;
            else
                OriginalStackTrace = e.StackTrace;
        }

        /// <summary>
        /// ExceptionBRARETEC constructor receiving a custom message
        /// </summary>
        /// <param name="sMessage">Message string</param>
        public ExceptionBRARETEC(string sMessage) : base(sMessage)
        {
        }

        /// <summary>
        /// ExceptionBRARETEC constructor receiving a custom message and an inner exception
        /// </summary>
        /// <param name="sMessage">Message string</param>
        /// <param name="InnerException">Inner exception</param>
        public ExceptionBRARETEC(string sMessage, Exception InnerException) : base(sMessage, InnerException)
        {
        }

        /// <summary>
        /// Complete error message including stack trace
        /// </summary>
        /// <param name="errorHeader">additional message to be added as header</param>
        /// <param name="addStackTrace">boolean to indicate if stack trace should be included</param>
        /// <returns>Full error description</returns>
        public string ErrorMessage(string errorHeader, bool addStackTrace = true)
        {
            // The header, followed by a blank line, is added only when it holds non-whitespace
            // text. With a null or empty header the text starts with "Error:".
            string sError = string.Format("{0}Error:\n{1}", 
                (!string.IsNullOrWhiteSpace(errorHeader)? errorHeader + "\n\n" : ""), 
                Message);

            if (addStackTrace)
            {
                // The stack trace of this wrapper is preferred. It is empty until the wrapper has
                // been thrown, so the trace captured from the wrapped exception is used as a
                // fallback.
                if (!string.IsNullOrEmpty(StackTrace))
                    sError += "\n\nStack Trace:\n" + StackTrace;
                else
                    if (OriginalStackTrace != null)
                        sError += "\n\nStack Trace:\n" + OriginalStackTrace;
            }

            // Walks the whole inner-exception chain, so every nested message appears in order from
            // outermost to innermost.
            for (Exception eInner = InnerException; eInner != null; eInner = eInner.InnerException)
            {
                sError += "\n\nInner Error:\n" + eInner.Message;
                if (addStackTrace && !string.IsNullOrEmpty(eInner.StackTrace))
                    sError += "\n\nStack Trace:\n" + eInner.StackTrace;
            }

            return sError;
        }

    }
}
