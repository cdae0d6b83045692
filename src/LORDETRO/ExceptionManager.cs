/*
 * Turns any exception into an ExceptionBRARETEC with a message phrased for its kind. Argument,
 * disposal, socket and SQL failures get formatted text and keep the original as the inner
 * exception, so ErrorMessage later lists its message and stack trace. All other exceptions go
 * through the wrapping constructor, which copies their message and inner exception. The first
 * matching type check wins.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Data.SqlClient;

namespace LORDETRO
{
    /// <summary>Exceptions management utilities</summary>
    public static class ExceptionManager
    {
        /// <summary>
        /// Customizes exceptions, helps to process them and returns a customized response that includes messages from all exceptions recursively
        /// </summary>
        /// <param name="e">The exception to customize</param>
        /// <returns>The customized exception</returns>
        public static ExceptionBRARETEC CustomizeException(Exception e)
        {
            if (e is AggregateException)
            {
                // Flatten unwraps nested AggregateExceptions into one level. The original stack
                // trace is stored under the OriginalStackTrace key because the wrapping
                // constructor prefers that key over the flattened copy's own trace, which is empty
                // because the copy was never thrown.
                AggregateException aggregateException = (e as AggregateException).Flatten();
                aggregateException.Data["OriginalStackTrace"] = e.StackTrace;
                return new ExceptionBRARETEC(aggregateException);
            }
            else if (e is ArgumentNullException)
            {
                ArgumentNullException ArgumentNullException = e as ArgumentNullException;
                return new ExceptionBRARETEC(string.Format("Parameter '{0}' cannot be null", ArgumentNullException.ParamName), ArgumentNullException);
            }
            else if (e is ArgumentOutOfRangeException)
            {
                ArgumentOutOfRangeException ArgumentOutOfRangeException = e as ArgumentOutOfRangeException;
                // With ParamName "x" and ActualValue 5, the text reads "Parameter 'x' value is out
                // of range: '5'". Without an actual value, it ends in a period.
                return new ExceptionBRARETEC(string.Format("Parameter '{0}' value is out of range{1}", 
                                ArgumentOutOfRangeException.ParamName, 
                                ArgumentOutOfRangeException.ActualValue != null? ": '" + ArgumentOutOfRangeException.ActualValue.ToString() + "'" : "."),
                            ArgumentOutOfRangeException);
            }
            else if (e is ObjectDisposedException)
            {
                ObjectDisposedException ObjectDisposedException = e as ObjectDisposedException;
                return new ExceptionBRARETEC(string.Format("Object already disposed: '{0}'", ObjectDisposedException.ObjectName), ObjectDisposedException);
            }
            else if (e is SocketException)
            {
                SocketException SocketException = e as SocketException;
                return new ExceptionBRARETEC(string.Format("Socket error #{0}: {1}", SocketException.ErrorCode.ToString(), SocketException.Message), SocketException);
            }
            else if (e is SqlException)
            {
                SqlException SqlException = e as SqlException;

                // Each SqlError is put on its own line as "number - message", so every error in a
                // multi-error batch is reported.
                StringBuilder stringErrors = new StringBuilder();
                foreach (SqlError Error in SqlException.Errors)
                    stringErrors.AppendLine(Error.Number + " - " + Error.Message);
    
                return new ExceptionBRARETEC(string.Format("SQL error #{0}: {1}", SqlException.ErrorCode.ToString(), stringErrors.ToString()), SqlException);
            }
            else
            {
                return new ExceptionBRARETEC(e);
            }
        }
    }
}
