using System.Windows.Input;
using Ralmefen.SafeId.Base.Helpers;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Models;
using Ralmefen.SafeId.Base.Utils;

namespace Ralmefen.SafeId.Base.ViewModels
{
    public class ErrorViewModel : BaseViewModel
    {
        public ErrorViewModel(ILoggerService loggerService, IPlatformService platformService, ErrorModel errorMessage)
            : base(loggerService, platformService, "ErrorVM")
        {
            ErrorMessageModel = errorMessage;
            ClosePageCommand = new ActionCommand(async () =>
            {
                await platformService.NavigateToAsync(typeof(MasterViewModel));
            });
        }

        public ErrorModel ErrorMessageModel { get; private set; }

        public string ExceptionMessage => ExceptionUtil.GetMessage(ErrorMessageModel?.Exception);

        public ICommand ClosePageCommand { get; private set; }
    }
}
