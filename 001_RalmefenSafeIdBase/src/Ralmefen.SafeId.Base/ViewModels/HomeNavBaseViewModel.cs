using System;
using System.Windows.Input;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Utils;

namespace Ralmefen.SafeId.Base.ViewModels
{
    public abstract class HomeNavBaseViewModel : BaseViewModel
    {
        public HomeNavBaseViewModel(ILoggerService loggerService, IPlatformService platformService, string tag)
            : base(loggerService, platformService, tag)
        {
            ToolbarItemCommand = new ActionParamCommand((param) => { ToolbarItemClicked(param); });
        }

        public ICommand ToolbarItemCommand { get; set; }

        protected virtual void ToolbarItemClicked(object param)
        {
            if (param is string s && s == "home")
            {
                NavigateToHome();
            }
        }

        protected async void NavigateToHome()
        {
            await PlatformService.NavigateToHomeAsync();
        }
    }
}
