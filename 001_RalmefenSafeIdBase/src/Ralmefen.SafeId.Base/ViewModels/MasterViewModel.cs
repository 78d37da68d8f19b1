/*
 * View model for the master menu: it keeps the local database, platform, logger and encryption
 * services passed to its constructor and exposes a single command, MenuItemTappedCommand, which
 * forwards the tapped item to MenuItemTap.
 */
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Utils;
using System.Windows.Input;

namespace Ralmefen.SafeId.Base.ViewModels
{
    public class MasterViewModel : SimpleBaseViewModel
    {
        #region Private members

        private readonly ILocalDatabaseService _localDatabaseService;
        private readonly IPlatformService _platformService;
        private readonly ILoggerService _loggerService;
        private readonly IEncryptionService _encryptionService;

        #endregion

        #region Constructors

        public MasterViewModel(ILocalDatabaseService localDatabaseService, IPlatformService platformService, ILoggerService loggerService, IEncryptionService encryptionService)
        {
            _localDatabaseService = localDatabaseService;
            _platformService = platformService;
            _loggerService = loggerService;
            _encryptionService = encryptionService;

            MenuItemTappedCommand = new ActionParamCommand(MenuItemTap);
        }

        #endregion

        #region Properties

        public ICommand MenuItemTappedCommand { get; private set; }

        #endregion

        #region Commands

        private void MenuItemTap(object param)
        {
            // The command parameter is expected to be the tapped item as a string; a null
            // parameter or one of any other type gives null here and the method returns at once.
            var menuItem = param as string;
            if (menuItem == null)
            {
                return;
            }
        }
        #endregion

        #region Methods
        #endregion
    }
}
