/*
 * Extends ICommand with parameterless awaitable execution, a busy flag and manual change
 * notification.
 */
using System.Threading.Tasks;
using System.Windows.Input;

namespace Ralmefen.SafeId.Base.Interfaces
{
    public interface IAsyncCommand : ICommand
    {
        bool IsExecuting { get; }

        bool CanExecute();

        Task ExecuteAsync();

        void RaiseCanExecuteChanged();
    }
}
