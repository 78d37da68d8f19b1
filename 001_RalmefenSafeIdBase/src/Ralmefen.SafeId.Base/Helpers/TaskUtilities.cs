using System;
using System.Threading.Tasks;
using Ralmefen.SafeId.Base.Interfaces;

namespace Ralmefen.SafeId.Base.Helpers
{
    public static class TaskUtilities
    {
        public static async void FireAndForgetSafeAsync(this Task task, IAsyncTaskErrorHandler handler = null)
        {
            try
            {
                await task;
            }
            catch (Exception ex)
            {
                handler?.HandleError(ex);
            }
        }
    }
}
