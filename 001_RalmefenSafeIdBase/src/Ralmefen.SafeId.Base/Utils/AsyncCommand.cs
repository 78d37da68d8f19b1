/*
 * Adapts an async delegate to ICommand. ExecuteAsync runs the delegate only when CanExecute
 * allows, and IsExecuting blocks a second run until the first completes. ICommand.Execute starts
 * ExecuteAsync without awaiting it and hands its task and the optional error handler to
 * TaskUtilities.
 */
using Ralmefen.SafeId.Base.Helpers;
using Ralmefen.SafeId.Base.Interfaces;
using System;
using System.Threading.Tasks;

namespace Ralmefen.SafeId.Base.Utils
{
    public class AsyncCommand : IAsyncCommand
    {
        private readonly Func<Task> _execute;
        private readonly Func<bool> _canExecute;
        private readonly IAsyncTaskErrorHandler _errorHandler;

        public AsyncCommand(
            Func<Task> execute,
            Func<bool> canExecute = null,
            IAsyncTaskErrorHandler errorHandler = null)
        {
            _execute = execute;
            _canExecute = canExecute;
            _errorHandler = errorHandler;
        }

        public event EventHandler CanExecuteChanged;
        public bool IsExecuting { get; private set; }

        /// <summary>
        /// A missing predicate counts as true; while a run is in progress this returns false
        /// whatever the predicate says.
        /// </summary>
        public bool CanExecute() => !IsExecuting && (_canExecute?.Invoke() ?? true);

        public async Task ExecuteAsync()
        {
            if (CanExecute())
            {
                try
                {
                    IsExecuting = true;
                    await _execute();
                }
                finally
                {
                    // Reset in finally so an exception from the delegate cannot leave the command
                    // disabled for good.
                    IsExecuting = false;
                }
            }

            // Raised after every call, including skipped ones, so bound controls re-query
            // CanExecute once a run ends.
            RaiseCanExecuteChanged();
        }

        public void RaiseCanExecuteChanged() =>
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        public bool CanExecute(object parameter) => CanExecute();
        public void Execute(object parameter) =>
            TaskUtilities.FireAndForgetSafeAsync(ExecuteAsync(), _errorHandler);
    }
}
