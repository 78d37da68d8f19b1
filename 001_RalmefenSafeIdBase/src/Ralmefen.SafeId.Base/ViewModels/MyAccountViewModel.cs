/*
 * Account screen model that shows the user's primary email, refreshes it from the SafeId API, and
 * reveals, copies, emails and resets the cloud backup key. The cached user from ICacheDataService
 * drives both the local and the remote load. The backup key is read from the local database and
 * decrypted by the encryption service, then held in BackupKey, which CopyCommand and
 * SendEmailCommand act on. Changes the view must see are raised on the main thread through the
 * platform service.
 */
using Ralmefen.SafeId.Base.Database;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.Utils;
using Newtonsoft.Json;
using System;
using Ralmefen.SafeId.Base.Models;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Ralmefen.SafeID.Common.Models;

namespace Ralmefen.SafeId.Base.ViewModels
{
    public class MyAccountViewModel : HomeNavBaseViewModel
    {
        #region Private members

        private readonly ILocalDatabaseService _localDatabaseService;
        private readonly IRestService _restService;
        private readonly IEncryptionService _encryptionService;
        private readonly ITokenSyncService _tokenSyncService;
        private readonly ICacheDataService _cacheDataService;
        #endregion

        #region Constructors

        public MyAccountViewModel(ILoggerService loggerService, ILocalDatabaseService localDatabaseService,
            IPlatformService platformService, IEncryptionService encryptionService,
            IDeviceService deviceService, ITokenSyncService tokenSyncService,
            ICacheDataService cacheDataService, IRestService restService)
            : base(loggerService, platformService, "MyAccountVM")
        {
            _localDatabaseService = localDatabaseService;
            _restService = restService;
            _encryptionService = encryptionService;
            _tokenSyncService = tokenSyncService;
            _cacheDataService = cacheDataService;

            LoadFromRemoteCommand = new AsyncCommand(LoadRemoteData);
            DisplayBackupKeyCommand = new AsyncCommand(DisplayBackupKey);
            SendEmailCommand = new AsyncCommand(SendEmail);
            // Starts empty, so copy and email have nothing to act on until DisplayBackupKey
            // succeeds.
            BackupKey = string.Empty;
            ResetCodeCommand = new ActionCommand(() => { ResetCode(); });
            // Copies whatever BackupKey holds, which is empty if the key was never unlocked, and
            // then shows a confirmation message.
            CopyCommand = new ActionCommand(() =>
            {
                deviceService.CopyToClipboard(BackupKey);
                DisplayInfomationMessage(TextProvider.GetValue("backup_key_copied"));
            });
        }

        #endregion

        #region Properties

        /// <summary>
        /// Assigned by the view and called directly on the main thread, with true when a cached
        /// user exists and false otherwise, so it must be set before data loads.
        /// </summary>
        public Action<bool> AddToolbarItemsCallback { get; set; }

        public ICommand LoadFromRemoteCommand { get; private set; }

        public ICommand DisplayBackupKeyCommand { get; private set; }

        public ICommand ResetCodeCommand { get; private set; }

        public ICommand CopyCommand { get; private set; }
        public ICommand SendEmailCommand { get; private set; }

        public string BackupKey { get; set; }
        public string PrimaryIdentity { get; set; }

        public bool SendEmailVisible { get; set; }

        #endregion

        #region Methods

        protected override async Task<bool> LoadDataAsync(bool force = false)
        {
            var user = await _cacheDataService.GetUser();
            // With no cached user, the token sync service is asked for the local user and the
            // account toolbar items are hidden; the load still reports success.
            if (user == null)
            {
                await _tokenSyncService.GetLocalUser(true);
                PlatformService.BeginInvokeOnMainThread(() =>
                {
                    AddToolbarItemsCallback(false);
                });
                return true;
            }

            PrimaryIdentity = user.PrimaryEmailAddress;

            PlatformService.BeginInvokeOnMainThread(() =>
            {
                AddToolbarItemsCallback(true);
                OnPropertyChanged("PrimaryIdentity");
            });
            return true;
        }

        private async Task LoadRemoteData()
        {
            IsBusy = true;
            Account userAccount = await _cacheDataService.GetUser();
            if (userAccount == null)
            {
                IsBusy = false;
                return;
            }

            var cancellationTokenSource = new CancellationTokenSource();
            // Fetches the account by its cached id using a cancellation token that nothing here
            // cancels.
            ApiResponse<Response<Account>> remoteUser = await _restService.Get<Response<Account>>(SettingsProvider.SafeIdApi,
                $"Accounts/{userAccount.Id}", cancellationTokenSource.Token);

            // A failed call or an empty payload leaves the cached account unchanged, but busy is
            // still cleared below. Only email and phone are copied onto the cached account, which
            // is serialized back to JSON under DnServerUserKey so later reads of the cached user
            // see the update.
            if (remoteUser.Data?.Data != null)
            {
                userAccount.PrimaryEmailAddress = remoteUser.Data.Data.PrimaryEmailAddress;
                userAccount.PrimaryPhone = remoteUser.Data.Data.PrimaryPhone;

                PrimaryIdentity = userAccount.PrimaryEmailAddress;

                await _cacheDataService.SaveKeyValue(DbConstants.DnServerUserKey, JsonConvert.SerializeObject(userAccount)).ConfigureAwait(true);
            }

            PlatformService.BeginInvokeOnMainThread(() =>
            {
                OnPropertyChanged("PrimaryIdentity");
                IsBusy = false;
            });
        }

        private async Task DisplayBackupKey()
        {
            // The key and the email button are cleared and announced first, so a failed lookup or
            // decrypt never leaves an earlier key on screen.
            BackupKey = string.Empty;
            SendEmailVisible = false;
            OnPropertyChanged("BackupKey");
            OnPropertyChanged("SendEmailVisible");
            var encryptedBackupKey = await _localDatabaseService.GetKeyValueAsync(DbConstants.CloudEncryptionKey).ConfigureAwait(true);
            if (!string.IsNullOrEmpty(encryptedBackupKey?.Value))
            {
                // The stored value is encrypted; it is decrypted with the false flag and shown,
                // together with the email button, only when the result is non-empty.
                var key = _encryptionService.DecryptString(encryptedBackupKey.Value, false);
                if (!string.IsNullOrEmpty(key))
                {
                    BackupKey = key;
                    SendEmailVisible = true;
                    OnPropertyChanged("BackupKey");
                    OnPropertyChanged("SendEmailVisible");
                }
            }
        }

        private async Task SendEmail()
        {
            // Emailing requires the key to be unlocked first; the key is sent as held in
            // BackupKey, and both success and failure are shown as info messages.
            if (string.IsNullOrEmpty(BackupKey))
            {
                ErrorMessage = TextProvider.GetValue("unlock_backup_key_first");
                return;
            }

            if (await _tokenSyncService.EmailBackupKey(BackupKey))
            {
                DisplayInfomationMessage(TextProvider.GetValue("email_sent_backup_key"));
            }
            else
            {
                DisplayInfomationMessage(TextProvider.GetValue("send_email_backup_key_failed"));
            }
        }

        private void ResetCode()
        {
            // Nothing changes unless the user confirms the warning. After that, the remote token
            // list is cleared, every token is queued for sync, and timely sync is flagged as
            // pending. Finally, CloudBackupKeyViewModel opens in reset mode so a new key can be
            // set.
            PlatformService.DisplayYesNo(TextProvider.GetValue("reset_backup_key_warning"),
                TextProvider.GetValue("reset_backup_key_warning_msg"), async (result) =>
                {
                    if (!result)
                    {
                        return;
                    }

                    //remove all tokens in first
                    await _cacheDataService.SaveKeyValue(DbConstants.DnRemoteTokensListKey, null, true).ConfigureAwait(true);
                    await _cacheDataService.PrepareAllTokensForSync().ConfigureAwait(true);
                    _cacheDataService.SetIsPendingTimelySync(true);
                    await PlatformService.NavigateToAsync(typeof(CloudBackupKeyViewModel), 
                        new BackupKeyNavOptions { IsResetCode = true }).ConfigureAwait(true);
                });
        }
        #endregion
    }
}
