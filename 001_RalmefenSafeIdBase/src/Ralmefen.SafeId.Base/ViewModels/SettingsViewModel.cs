/*
 * View model for the settings screen; it only forwards its logger, platform service and tag to the
 * base view model.
 */
using Ralmefen.SafeId.Base.Interfaces;

namespace Ralmefen.SafeId.Base.ViewModels
{
  public class SettingsViewModel : BaseViewModel
  {
    public SettingsViewModel(ILoggerService loggerService, IPlatformService platformService, string tag) : base(loggerService, platformService, tag)
    {
    }
  }
}
