using System;

namespace Ralmefen.SafeId.Base.Interfaces
{
    public interface IAsyncTaskErrorHandler
    {
        Action<Exception> ExceptionCallback { get; set; }

        void HandleError(Exception ex);
    }
}
