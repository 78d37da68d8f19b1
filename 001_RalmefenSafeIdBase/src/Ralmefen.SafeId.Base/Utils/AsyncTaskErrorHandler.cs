/*
 * Passes each handled exception to a settable callback; when none is assigned, HandleError does
 * nothing.
 */
using System;
using Ralmefen.SafeId.Base.Interfaces;

namespace Ralmefen.SafeId.Base.Utils
{
    public class AsyncTaskErrorHandler : IAsyncTaskErrorHandler
    {
        public Action<Exception> ExceptionCallback { get; set; }

        public void HandleError(Exception ex)
        {
            ExceptionCallback?.Invoke(ex);
        }
    }
}
