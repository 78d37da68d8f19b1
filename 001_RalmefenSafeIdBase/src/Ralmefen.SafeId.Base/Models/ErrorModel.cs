/*
 * Bundles a title, an exception, an error code and a detail message that describe one error.
 */
using System;


namespace Ralmefen.SafeId.Base.Models
{
    public class ErrorModel
    {
        public string Title { get; set; }
        public Exception Exception { get; set; }
        public string ErrorCode { get; set; }
        public string DetailMessage { get; set; }
    }
}
