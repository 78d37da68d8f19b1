using System;
using System.Windows.Input;

namespace Ralmefen.SafeId.Base.Utils
{
    public class ActionParamCommand : ICommand
    {
        private readonly Action<object> _execute;

        public ActionParamCommand(Action<object> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute(parameter);
    }
}
