using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Models;

namespace Ralmefen.SafeId.Base.ViewModels
{
    public class HelpDetailViewModel : HomeNavBaseViewModel
    {
        public HelpDetailViewModel(ILoggerService loggerService, IPlatformService platformService,TutorialItem tutorialItem)
            : base(loggerService, platformService, "HelpSafeIdVM")
        {
            TutorialItem = tutorialItem;
        }

        public TutorialItem TutorialItem { get; }
        
    }
}
