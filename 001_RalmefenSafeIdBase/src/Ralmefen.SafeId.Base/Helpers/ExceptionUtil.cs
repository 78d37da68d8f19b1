/*
 * Flattens an exception chain into one line, from outermost to innermost, with each message
 * prefixed " => at ". Only the outer exception's stack trace is appended.
 */
using System;

namespace Ralmefen.SafeId.Base.Helpers
{
    public class ExceptionUtil
    {
        public static string GetMessage(Exception exception)
        {
            string output = string.Empty;
            Exception ex = exception;

            while (ex != null)
            {
                output = output + $" => at {ex.Message}";
                ex = ex.InnerException;
            }

            return $"{output},StackTrace {exception.StackTrace}";
        }
    }
}
