using System;
using System.Windows.Input;
using Ralmefen.SafeId.Base.Database;
using Ralmefen.SafeId.Base.Helpers;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Models;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.Utils;
using Ralmefen.SafeID.Common.Helpers;
using Ralmefen.SafeID.Common.Models;
using Newtonsoft.Json;

namespace Ralmefen.SafeId.Base.ViewModels
{
    public class CloudBackupKeyViewModel : BaseViewModel
    {

        private readonly IEncryptionService _encryptionService;
        private readonly IRestService _restService;
        private readonly ILocalDatabaseService _localDatabaseService;
        private readonly ITokenSyncService _tokenSyncService;
        private readonly ICacheDataService _cacheDataService;

        private string _cloudEncryptionkey;
        private string _message;
        private string _generatedBackupKey;
        private string _backupKey;
        private string _backupHash;
        private int _backupRevision;
        private bool _verifyVisible;
        private bool _sendEmailVisible;
        private bool _enableReset;
        private BackupKeyNavOptions _options;

        public CloudBackupKeyViewModel(ILoggerService loggerService, IPlatformService platformService,
            IEncryptionService encryptionService, IRestService restService, IDeviceService deviceService,
            ITokenSyncService tokenSyncService, ILocalDatabaseService localDatabaseService, ICacheDataService cacheDataService, BackupKeyNavOptions options)
            : base(loggerService, platformService, "CloudBackupVM")
        {
            _encryptionService = encryptionService;
            _restService = restService;
            _localDatabaseService = localDatabaseService;
            _tokenSyncService = tokenSyncService;
            _cacheDataService = cacheDataService;
            _options = options;

            SendEmailCommand = new ActionCommand(() => { SendEmail(); });
            ContinueToAppCommand = new ActionCommand(() =>
            {
                PlatformService.DisplayYesNo(TextProvider.GetValue("backup_view_continue_app_title"),
                    TextProvider.GetValue("backup_view_continue_app_msg"), async delegate (bool result)
                    {
                        if (!result)
                        {
                            return;
                        }
                        PlatformService.OnlineLoginCheckForHomeDone = false;
                        await PlatformService.NavigateToAsync(typeof(TokenUploadListViewModel));
                    });
            });
            VerifyCodeCommand = new ActionCommand(() => { VerifyCode(); });
            ResetCodeCommand = new ActionCommand(() => { ResetCode(); });
            CopyCommand = new ActionCommand(() =>
            {
                deviceService.CopyToClipboard(_generatedBackupKey);
                DisplayInfomationMessage(TextProvider.GetValue("backup_key_copied"));
            });
            CancelVerificationCommand = new ActionCommand(() =>
            {
                PlatformService.DisplayYesNo(TextProvider.GetValue("cancel_backup_key_title"),
                    TextProvider.GetValue("cancel_backup_key_msg"), async delegate (bool result)
                    {
                        if (!result)
                        {
                            return;
                        }
                        await _localDatabaseService.RemoveKeyValuePair(DbConstants.CloudEncryptionKey).ConfigureAwait(true);
                        _encryptionService.SetServerBackupKey(null);
                        await _cacheDataService.SaveKeyValue(DbConstants.BackupKeyCancel, "true", false);
                        PlatformService.OnlineLoginCheckForHomeDone = true;
                        await PlatformService.NavigateToAsync(typeof(TokenListViewModel));
                    });
            });
        }

        #region Properties

        public string CloudEncryptionkey
        {
            get => _cloudEncryptionkey;
            set
            {
                _cloudEncryptionkey = value;
                OnPropertyChanged("CloudEncryptionkey");
            }
        }

        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                OnPropertyChanged("Message");
            }
        }

        public string BackupKey
        {
            get => _backupKey;
            set
            {
                _backupKey = value;
                OnPropertyChanged("BackupKey");
            }
        }

        public bool EnableReset
        {
            get => _enableReset && VerifyVisible;
        }

        public string GeneratedBackupKey
        {
            get => _generatedBackupKey;
        }

        public bool VerifyVisible
        {
            get => _verifyVisible;
            set
            {
                _verifyVisible = value;
                OnPropertyChanged("VerifyVisible");
            }
        }

        public bool SendEmailVisible
        {
            get => _sendEmailVisible;
            set
            {
                _sendEmailVisible = value;
                OnPropertyChanged("SendEmailVisible");
            }
        }

        public ICommand VerifyCodeCommand { get; private set; }
        public ICommand CancelVerificationCommand { get; private set; }
        public ICommand ResetCodeCommand { get; private set; }
        public ICommand SendEmailCommand { get; private set; }
        public ICommand CopyCommand { get; private set; }
        public ICommand ContinueToAppCommand { get; private set; }
        #endregion

        protected override async System.Threading.Tasks.Task<bool> LoadDataAsync(bool force = false)
        {
            _verifyVisible = false;
            _sendEmailVisible = false;
            _enableReset = false;

            var userAccount = await _cacheDataService.GetUser();
            if (userAccount == null)
            {
                var skip = await _cacheDataService.GetOnlineAccountSkip();
                if (!skip)
                {
                    PlatformService.NavigateToOnUI(typeof(RegisterOnlineAccountViewModel));
                }
                else
                {
                    // Display popup need account
                    PlatformService.DisplayYesNoOnUI(TextProvider.GetValue("online_account_need_title"),
                        TextProvider.GetValue("online_account_need_message"), delegate (bool result)
                        {
                            if (result)
                            {
                                PlatformService.NavigateToOnUI(typeof(RegisterOnlineAccountViewModel));
                            }
                        });
                    PlatformService.BeginInvokeOnMainThread(() =>
                    {
                        ErrorMessage = TextProvider.GetValue("online_account_need_message");
                    });
                }

                return true;
            }


            var cancellationTokenSource = new System.Threading.CancellationTokenSource();
            var serverBackupKeyResult =
                await _restService.Get<Response<Account>>(SettingsProvider.SafeIdApi,
                    $"Accounts/{userAccount.Id}", cancellationTokenSource.Token, true);
            if (serverBackupKeyResult.Data?.Data == null)
            {
                if (serverBackupKeyResult.Code == Constants.Unauthorize || serverBackupKeyResult.Data?.ErrorCode == ErrorCodes.NotFound)
                {
                    // Not authorized.
                    await _cacheDataService.CleanRemoteDataOnUnauthorize();
                    await _cacheDataService.SaveKeyValue(DbConstants.DnServerUserKey, null);
                    await _cacheDataService.SaveKeyValue(DbConstants.DnRemoteTokensListKey, null);
                    PlatformService.OnlineLoginCheckForHomeDone = false;
                    PlatformService.NavigateToOnUI(typeof(TokenListViewModel));
                    return true;
                }
                PlatformService.BeginInvokeOnMainThread(() =>
                {
                    ErrorMessage = TextProvider.GetValue("error_occured_when_getting_data");
                });
                return true;
            }
            
            if (_options != null)
            {
                if (_options.IsResetCode)
                {
                    // Reset backup key
                    PlatformService.OnlineLoginCheckForHomeDone = false;
                    return await GenerateNewBackupKey(createNew: true);
                }

                _options = null;
            }

            if (string.IsNullOrEmpty(serverBackupKeyResult.Data.Data.BackupKeyHash))
            {
                return await GenerateNewBackupKey();
            }

            // Check hash
            _backupHash = serverBackupKeyResult.Data.Data.BackupKeyHash;
            _backupRevision = serverBackupKeyResult.Data.Data.BackupKeyRevision;
            var message = TextProvider.GetValue("enter_server_backupkey_msg");
            var cloudEncyrptionKey = await _localDatabaseService.GetKeyValueAsync(DbConstants.CloudEncryptionKey);
            if (!string.IsNullOrEmpty(cloudEncyrptionKey?.Value))
            {
                var decrypted = _encryptionService.DecryptString(cloudEncyrptionKey.Value, false);
                if (!string.IsNullOrEmpty(decrypted))
                {
                    var hash = decrypted.GetHash();
                    if (_backupHash == hash)
                    {
                        userAccount.BackupKeyHash = _backupHash;
                        userAccount.BackupKeyRevision = _backupRevision;
                        _generatedBackupKey = decrypted;
                        _encryptionService.SetServerBackupKey(decrypted);
                        await _cacheDataService.SaveKeyValue(DbConstants.DnServerUserKey, JsonConvert.SerializeObject(userAccount), false);
                        PlatformService.OnlineLoginCheckForHomeDone = false;
                        PlatformService.NavigateToOnUI(typeof(TokenUploadListViewModel));
                        return true;
                    }
                    message = TextProvider.GetValue("server_backup_key_changed");
                }
            }
            else
            {
                _enableReset = true;
            }

            PlatformService.BeginInvokeOnMainThread(() =>
            {
                Message = message;
                _verifyVisible = true;
                OnPropertyChanged("VerifyVisible");
                OnPropertyChanged("SendEmailVisible");
                OnPropertyChanged("EnableReset");
            });

            return true;
        }

        /// <summary>
        /// Generate a new backup key and save
        /// </summary>
        private async System.Threading.Tasks.Task<bool> GenerateNewBackupKey(bool createNew = false)
        {
            _verifyVisible = false;
            var userAccount = await _cacheDataService.GetUser();
            PlatformService.BeginInvokeOnMainThread(() =>
            {
                ErrorMessage = string.Empty;
            });
            if (!createNew)
            {
                var cloudEncyrptionKey = await _localDatabaseService.GetKeyValueAsync(DbConstants.CloudEncryptionKey);
                if (!string.IsNullOrEmpty(cloudEncyrptionKey?.Value))
                {
                    var decrypted = _encryptionService.DecryptString(cloudEncyrptionKey.Value, false);
                    if (!string.IsNullOrEmpty(decrypted))
                    {
                        _generatedBackupKey = decrypted;
                    }
                }
            }

            if (string.IsNullOrEmpty(_generatedBackupKey))
            {
                _generatedBackupKey = CodeHelper.GetABackupCode();
            }

            var backupCodeHash = _generatedBackupKey.GetHash();
            var encryptedCode = _encryptionService.EncryptString(_generatedBackupKey, false);

            var cancellationTokenSource = new System.Threading.CancellationTokenSource();
            var backupResponseServer = await _restService.Post<Response<int>>(SettingsProvider.SafeIdApi, new BackupKeyUpdateRequest
            {
                KeyHash = backupCodeHash
            }, "Accounts/UpdateBackupKey", cancellationTokenSource.Token, true);
            if (backupResponseServer.Code != Constants.SuccessCode)
            {
                PlatformService.BeginInvokeOnMainThread(() =>
                {
                    ErrorMessage = TextProvider.GetValue("error_occured_when_saving_data");
                });
                return true;
            }

            var addCloudKeyResult = await _localDatabaseService.AddKeyValuePair(DbConstants.CloudEncryptionKey, encryptedCode);
            if (!addCloudKeyResult)
            {
                PlatformService.BeginInvokeOnMainThread(() =>
                {
                    ErrorMessage = TextProvider.GetValue("save_failed_try_again_backup_key");
                });
                return true;
            }

            userAccount.BackupKeyHash = backupCodeHash;
            userAccount.BackupKeyRevision = backupResponseServer.Data.Data;
            _encryptionService.SetServerBackupKey(_generatedBackupKey);
            await _cacheDataService.SaveKeyValue(DbConstants.DnServerUserKey, JsonConvert.SerializeObject(userAccount), false);
            PlatformService.BeginInvokeOnMainThread(() =>
            {
                Message = TextProvider.GetValue("send_email_with_backupkey_or_copy");
                _sendEmailVisible = true;
                OnPropertyChanged("VerifyVisible");
                OnPropertyChanged("SendEmailVisible");
                OnPropertyChanged("GeneratedBackupKey");
                OnPropertyChanged("EnableReset");
            });

            return true;
        }

        private async void SendEmail()
        {
            if (string.IsNullOrEmpty(_generatedBackupKey))
            {
                ErrorMessage = TextProvider.GetValue("backupkey_empty_try_again");
                return;
            }

            var result = await _tokenSyncService.EmailBackupKey(_generatedBackupKey);
            if (result)
            {
                DisplayInfomationMessage(TextProvider.GetValue("email_sent_backup_key"));
                return;
            }

            DisplayInfomationMessage(TextProvider.GetValue("send_email_backup_key_failed"));
        }

        private async void VerifyCode()
        {
            var userAccount = await _cacheDataService.GetUser();
            if (string.IsNullOrEmpty(_backupKey))
            {
                ErrorMessage = TextProvider.GetValue("please_enter_backup_key");
                return;
            }

            if (_backupKey.GetHash() != _backupHash)
            {
                ErrorMessage = TextProvider.GetValue("backup_key_invalid");
                return;
            }

            _generatedBackupKey = _backupKey;
            var encryptedBackupKey = _encryptionService.EncryptString(_generatedBackupKey, false);
            var addCloudKeyResult = await _localDatabaseService.AddKeyValuePair(DbConstants.CloudEncryptionKey, encryptedBackupKey).ConfigureAwait(true);
            if (!addCloudKeyResult)
            {
                Message = TextProvider.GetValue("save_failed_try_again_backup_key");
                return;
            }

            userAccount.BackupKeyHash = _backupHash;
            userAccount.BackupKeyRevision = _backupRevision;
            _encryptionService.SetServerBackupKey(_generatedBackupKey);
            await _cacheDataService.SaveKeyValue(DbConstants.DnServerUserKey, JsonConvert.SerializeObject(userAccount), false).ConfigureAwait(true);
            PlatformService.OnlineLoginCheckForHomeDone = false;
            await PlatformService.NavigateToAsync(typeof(TokenUploadListViewModel));
        }

        private void ResetCode()
        {
            PlatformService.DisplayYesNo(TextProvider.GetValue("reset_backup_key_warning"),
                TextProvider.GetValue("reset_backup_key_warning_msg"), async delegate (bool result)
                {
                    if (!result)
                    {
                        return;
                    }

                    await GenerateNewBackupKey();
                });
        }
    }
}
