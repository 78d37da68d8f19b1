/*
 * View model for PIN setup with no state or commands of its own; its constructor only passes the
 * logger, platform service and caller-supplied tag to BaseViewModel.
 */
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Models;
using Ralmefen.SafeId.Base.Utils;
using Ralmefen.SafeId.Base.Helpers;
using Ralmefen.SafeId.Base.Services;
using Autofac;

namespace Ralmefen.SafeId.Base.ViewModels
{
    public class PinSetupViewModel : BaseViewModel
    {
        #region Constructors

        public PinSetupViewModel(ILoggerService loggerService, IPlatformService platformService, string tag) : base(loggerService, platformService, tag)
        {
        }
        #endregion
    }
}
