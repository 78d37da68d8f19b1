/*
 * Runs the app's unlock screen: Init reads the stored login type, PIN hash, encrypted master keys,
 * backup keys and check values, then sends the user to registration, unlocks straight away, or
 * shows PIN or biometric entry. The PIN command and the biometric callback both decrypt two master
 * keys and hand them to the encryption service before navigating to the token list. A failed
 * biometric decryption sets a flag so the next PIN login goes straight to the PIN-protected backup
 * keys. A successful backup decryption re-saves both keys as the primary master keys. All visible
 * state changes are pushed to the main thread.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Ralmefen.SafeId.Base.Database;
using Ralmefen.SafeId.Base.Helpers;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Models;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.Utils;

namespace Ralmefen.SafeId.Base.ViewModels
{
    public class LoginAppViewModel : BaseViewModel
    {
        /// <summary>
        /// Set only when biometric decryption fails; from then on, every PIN login in this instance
        /// skips the primary keys and uses the backup keys.
        /// </summary>
        private bool _biometricDecryptionFailed = false;
        private string _bioLoginType;


        private bool _showBio;
        public bool ShowBio
        {
            get => _showBio;
            set
            {
                _showBio = value; 
                OnPropertyChanged(nameof(ShowBio));
            }
        }

        private bool _showPin = false;
        public bool ShowPin
        {
            get => _showPin;
            set { _showPin = value;
                OnPropertyChanged(nameof(ShowPin));
            }
        }

        private bool _tryAgainVisible = false;
        public bool TryAgainVisible
        {
            // Hidden while busy even if the flag is set. UpdateBusyStatus raises the change
            // notification, so a busy change refreshes this value.
            get => _tryAgainVisible && !IsBusy;
            set { _tryAgainVisible = value;
                OnPropertyChanged(nameof(TryAgainVisible));
            }
        }

        private string _bioLoginMessage;
        public string BioLoginMessage
        {
            get => _bioLoginMessage ;
            set { _bioLoginMessage = value;
                OnPropertyChanged(nameof(BioLoginMessage));
            }
        }

        public string AppVersionString { get; set; }
 

        public string Pin { get ; set ; }

        private bool _bothLoginAvailable = false;
        public bool BothLoginAvailable
        {
            // The setter raises no change notification. The view only sees a new value after
            // UpdateBusyStatus runs or an explicit OnPropertyChanged call.
            get => _bothLoginAvailable && !IsBusy;
            set => _bothLoginAvailable = value;
        }

        public AppResetViewModel AppResetViewModel { get; private set; }

        public ICommand LoginCommand{ get; private set; }

        public ICommand BiometricLoginCommand { get; private set; }

        public ICommand OpenRalmefenWebCommand { get; private set; }

        public ICommand TryWithPinCommand { get; private set; }
        public ICommand TryWithBioCommand { get; private set; }

        public ICommand ResetPINCommand { get; private set; }

        public Action FocusPinCallback { get; set; }

        private readonly ILoggerService _loggerService;
        private readonly ILocalDatabaseService _localDatabaseService;
        private readonly ILocalAuthenticateService _localAuthenticateService;
        private readonly IEncryptionService _encryptionService;
        private readonly IEncryptionKeyService _encryptionKeyService;
        private readonly IAnalyticsService _analyticsService;
        private readonly ICacheDataService _cacheDataService;
        public Action ShowAppResetDialogCallback { get; set; }

        /// <summary>
        /// Loaded once by Init and read by the commands, so the commands expect Init to have
        /// finished first.
        /// </summary>
        private string _hashedPinValue;
        private string _encryptedKeyValue1;
        private string _encryptedKeyValue2;
        private string _backupEncryptedKeyValue1;
        private string _backupEncryptedKeyValue2;
        private string _encryptedCheckValue1;
        private string _encryptedCheckValue2;

        public LoginAppViewModel(ILoggerService loggerService, IPlatformService platformService, ILocalDatabaseService localDatabaseService, 
            IEncryptionService encryptionService, IEncryptionKeyService encryptionKeyService, ILocalAuthenticateService localAuthenticateService,
            IDeviceService deviceService, ICacheDataService cacheDataService, IAnalyticsService analyticsService, AppResetViewModel appResetViewModel) : base(loggerService, platformService, "StartupVM")
        {
            _loggerService = loggerService;
            _localDatabaseService = localDatabaseService;
            _localAuthenticateService = localAuthenticateService;
            _encryptionService = encryptionService;
            _encryptionKeyService = encryptionKeyService;
            _analyticsService = analyticsService;
            _cacheDataService = cacheDataService;

            this.AppResetViewModel = appResetViewModel;

            // Any key left in the shared encryption service is dropped, so nothing stays
            // decryptable until one of the login paths calls SetKey again.
            _encryptionService.ClearKey();
            AppVersionString = deviceService.GetAppVersion();
            Pin = string.Empty;


            BiometricLoginCommand = new ActionCommand(BiometricLogin);

            TryWithPinCommand = new ActionCommand(() =>
            {
                ShowBio = false;
                ShowPin = true;
            });

            TryWithBioCommand = new ActionCommand(() =>
            { 
                ShowPin = false;
                ShowBio = true;
                BiometricLogin();
            });

            ResetPINCommand = new ActionCommand(() =>
            {
                ShowAppResetDialogCallback?.Invoke();
                appResetViewModel.DialogVisible = true;
            });

            // Steps run in order: empty check, lockout check, hash comparison, then key
            // decryption. Each failure path clears the busy state, either itself or through a
            // callback, and returns. The success path leaves the view busy while navigation runs.
            LoginCommand = new ActionCommand(async () =>
            {
                ErrorMessage = string.Empty;
                UpdateBusyStatus(true);
                
                if (string.IsNullOrEmpty(Pin))
                {
                    ErrorMessage = TextProvider.GetValue("invalid_pin");
                    UpdateBusyStatus(false);
                    return;
                }

                // When the service reports a lockout, the callback shows its message and ends the
                // busy state, and this command stops.
                if (await _encryptionKeyService.CheckIsLockedForLogin((message) =>
                {
                    ErrorMessage = message;
                    UpdateBusyStatus(false);
                })
                    ) { return; }
                
                var hashedPin = StringCipher.GetHash(Pin); 

                // Only the hash of the entered PIN is compared against the stored one. On a
                // mismatch, the service reports the outcome through the callback.
                if (_hashedPinValue != hashedPin)
                {
                    await _encryptionKeyService.InvalidLoginPin((message) =>
                    {
                        ErrorMessage = message;
                        UpdateBusyStatus(false);
                    });

                    return;
                }
 
                string mainKey, mainKey2;

                if (_biometricDecryptionFailed)
                {
                    (mainKey, mainKey2) = await TryWithBackupKey(Pin).ConfigureAwait(true);
                    if (mainKey == null || mainKey2 == null)
                        return;
                }
                else
                {
                    mainKey = await _encryptionKeyService.DecryptMainKey(_encryptedKeyValue1, Pin,_encryptedCheckValue1).ConfigureAwait(true);
                    mainKey2 = await _encryptionKeyService. DecryptMainKey(_encryptedKeyValue2, Pin, _encryptedCheckValue2).ConfigureAwait(true);

                    // Both null and the "key-na" result count as failure. When either key fails,
                    // the PIN-protected backup copies are tried next.
                    if (mainKey == null || mainKey == "key-na" || mainKey2 == null || mainKey2 == "key-na")
                    {
                        (mainKey, mainKey2) = await TryWithBackupKey(Pin).ConfigureAwait(true);
                        if (mainKey == null || mainKey2 == null)
                            return;
                    }
                }
                
                _encryptionService.SetKey(mainKey, mainKey2);
                NavigateToMaster();
            });

            OpenRalmefenWebCommand = new ActionCommand(async () =>
            {
                await PlatformService.OpenInBrowser("http://www.vendor.example");
            });

            ErrorMessage = string.Empty;
            UpdateBusyStatus(false);
        }

        /// <summary>
        /// Decrypts both backup keys with the PIN and checks key 1 against the stored check value.
        /// It then re-encrypts both keys with the PIN and saves them as the primary master keys, so
        /// later PIN logins take the normal path. Returns (null, null) after setting the error text
        /// when either step fails.
        /// </summary>
        private async Task<(string, string)> TryWithBackupKey(string pin)
        {
            var mainKey = _encryptionKeyService.DecryptBackupKeyWithPIN(_backupEncryptedKeyValue1, pin);
            var mainKey2 = _encryptionKeyService.DecryptBackupKeyWithPIN(_backupEncryptedKeyValue2, pin);

            if (string.IsNullOrEmpty(mainKey) || string.IsNullOrEmpty(mainKey2))
            {
                // The error and busy updates are posted to the main thread, since this method can
                // be reached from awaited code.
                PlatformService.BeginInvokeOnMainThread(() =>
                {
                    ErrorMessage = TextProvider.GetValue("cannot_decrypt_key_clean_data");
                    UpdateBusyStatus(false);
                });

                // The analytics event only records whether the first backup key was empty; no key
                // material is logged.
                _analyticsService.LogEvent("Backup Key Failed", string.IsNullOrEmpty(_backupEncryptedKeyValue1) ? "backup key empty" : "backup key not empty");
                return (null,null);
            }

            

            // Only key 1 is checked: the first check value must decrypt under it to the fixed
            // client marker. Key 2 is re-saved without its own check.
            var decryptChecker = StringCipher.Decrypt(_encryptedCheckValue1, mainKey, PlatformService.EncryptionKeySize, PlatformService.EncryptionByteLength);

            if (decryptChecker != "SAFEIDCLIENT")
            {
                PlatformService.BeginInvokeOnMainThread(() =>
                {
                    ErrorMessage = TextProvider.GetValue("cannot_decrypt_key_clean_data");
                    UpdateBusyStatus(false);
                });
                return (null, null);
            }

            var encryptMainKey = _encryptionKeyService.EncryptMainKeyRegisterModeOnly(mainKey, pin);
            var encryptedMainKey2 = _encryptionKeyService.EncryptMainKeyRegisterModeOnly(mainKey2, pin, true);
            // This overwrites the primary master key records, replacing the values that failed to
            // decrypt.
            await _cacheDataService.SaveKeyValue(DbConstants.DnAppMasterKey1, encryptMainKey, false, 0);
            await _cacheDataService.SaveKeyValue(DbConstants.DnAppMasterKey2, encryptedMainKey2, false, 0);

            return (mainKey, mainKey2);
        }

   
        public async Task Init()
        {
            // Passes the retry count and lockout seconds from the active policy to the key
            // service.
            _encryptionKeyService.Setup(PlatformService.ActivePolicy.MaxPinRetries, PlatformService.ActivePolicy.PinLockoutTimeSeconds);
            _hashedPinValue = await _cacheDataService.GetAppHashedPin();

            if (!string.IsNullOrEmpty(_hashedPinValue))
            {
                // Starts from a date a hundred years back as the "unknown" marker. A failed
                // TryParse sets the date to DateTime.MinValue, which is below the cutoff, so it is
                // replaced with now and written back. A missing value keeps the marker, which was
                // taken from an earlier clock read than the cutoff, so it normally falls below it
                // as well.
                DateTime createdDate = DateTime.Now.AddYears(-100);
                var keyValue = await _localDatabaseService.GetKeyValueAsync("pin_created_date");

                if (!string.IsNullOrEmpty(keyValue?.Value))
                {
                    DateTime.TryParse(keyValue.Value, out createdDate);
                }
                if (createdDate < (DateTime.Now.AddYears(-100)))
                {
                    createdDate = DateTime.Now;
                    await _localDatabaseService.AddKeyValuePair("pin_created_date", DateTime.Now.Date.ToString(), 0, false);
                }
                
                // Expiry needs a positive policy lifetime. For example, with PinLifetime 30, a PIN
                // created 31 days ago counts as expired, while one created exactly 30 days ago
                // does not, because the comparison is strict.
                PlatformService.IsPinExpired = PlatformService.ActivePolicy?.PinLifetime > 0 && createdDate.AddDays(PlatformService.ActivePolicy.PinLifetime) < DateTime.Now.Date;
            }

            var loginType = await _cacheDataService.GetAppLoginType();

            // No stored login type is treated as an unregistered app.
            if ( loginType == null)
            {
                PlatformService.NavigateToOnUI(typeof(RegisterAppViewModel), null);
                return;
            }

            _encryptedKeyValue1 = await _cacheDataService.GetAppMasterKey1();
            _encryptedKeyValue2 = await _cacheDataService.GetAppMasterKey2();

            _encryptedCheckValue1 = await _cacheDataService.GetAppLoginEncryptCheckKey1();
            _encryptedCheckValue2 = await _cacheDataService.GetAppLoginEncryptCheckKey2();

            _backupEncryptedKeyValue1 = await _cacheDataService.GetAppBackupMasterKey1();
            _backupEncryptedKeyValue2 = await _cacheDataService.GetAppBackupMasterKey2();

            // A missing primary key 1 or check value 1 triggers a reset. So does a PIN-based login
            // type without a stored PIN hash. The reset clears the login type, both master keys,
            // both check values and the PIN hash, then sends the user to registration. Key 2 and
            // the backup keys are not part of this test.
            if (string.IsNullOrEmpty(_encryptedKeyValue1) || string.IsNullOrEmpty(_encryptedCheckValue1) || 
                ((loginType.Equals(DbConstants.LoginTypeBoth) || loginType.Equals(DbConstants.LoginTypePin)) && string.IsNullOrEmpty(_hashedPinValue))) // if PIN encrypt the key and PIN not found
            {
                await _cacheDataService.SaveKeyValue(DbConstants.DnAppLoginTypeKey, null, true);
                await _cacheDataService.SaveKeyValue(DbConstants.DnAppMasterKey1, null, true);
                await _cacheDataService.SaveKeyValue(DbConstants.DnAppMasterKey2, null, true);

                await _cacheDataService.SaveKeyValue(DbConstants.DnAppLoginEncryptCheckKey1, null, true);
                await _cacheDataService.SaveKeyValue(DbConstants.DnAppLoginEncryptCheckKey2, null, true);

                await _cacheDataService.SaveKeyValue(DbConstants.DnAppHashedPinKey, null, true);
                PlatformService.NavigateToOnUI(typeof(RegisterAppViewModel), null);
                PlatformService.BeginInvokeOnMainThread(() => UpdateBusyStatus(false));
                return;
            }
            
            // With no app lock, key 1 is decrypted without a PIN and the app opens right away,
            // using a single key with null as the second key.
            if (loginType.Equals(DbConstants.LoginTypeNone))
            {
                PlatformService.AppLockEnabled = false;
                var mainKey = await _encryptionKeyService.DecryptMainKey(_encryptedKeyValue1, null, _encryptedCheckValue1, true);

                if (mainKey == null)
                {
                    // Only a "Yes" answer continues. The new key is the Base64 of a fresh GUID's
                    // UTF-8 text. ClearMainKeyAndCreateNewKey wipes the old encrypted data before
                    // this key is stored. A false result would throw, but that method always
                    // returns true.
                    PlatformService.DisplayYesNoOnUI("Decryption failed", "We encrypt data to ensure the security of your data. But now it's failed to decrypt data. This can happens because of OS update or system changes on your local device. Would you like to create a new key but this will erase your previous data?", async (result) =>
                    {
                        if (!result)
                            return;
                        var bytes = Encoding.UTF8.GetBytes((Guid.NewGuid().ToString()));
                        var mainKeyToBeEncrypt1 = Convert.ToBase64String(bytes);

                        if (!await ClearMainKeyAndCreateNewKey(mainKeyToBeEncrypt1))
                            throw new InvalidOperationException("Main key failed");

                        mainKey = mainKeyToBeEncrypt1;

                        _encryptionService.SetKey(mainKey, null);
                        NavigateToMaster();
                        PlatformService.BeginInvokeOnMainThread(() => UpdateBusyStatus(false));
                    }, "Yes", "No");
                    return;
                }
                _encryptionService.SetKey(mainKey , null);
                NavigateToMaster();
                PlatformService.BeginInvokeOnMainThread(() => UpdateBusyStatus(false));
                return;
            }

            PlatformService.AppLockEnabled = true;
            // From here on, the login type uses PIN and/or biometrics. "Both" opens with the
            // biometric prompt; any other type shows PIN entry.
            if (loginType.Equals(DbConstants.LoginTypeBoth))
            {
                BothLoginAvailable = true;
                _bioLoginType = _cacheDataService.GetBioLoginType();

                // Written to the backing field, and the change notification is raised below inside
                // the main-thread block.
                _bioLoginMessage = TextProvider.GetValue("unlock_with") + " " + _bioLoginType;
                PlatformService.BeginInvokeOnMainThread(() =>
                {
                    ShowPin = false;
                    ShowBio = true;
                    TryAgainVisible = true;
                    OnPropertyChanged(nameof(BioLoginMessage));
                    OnPropertyChanged(nameof(BothLoginAvailable));

                    // The biometric prompt starts at once on the main thread. The user can still
                    // switch to PIN through TryWithPinCommand.
                    BiometricLogin();

                });
                
            }
            else
            {
                PlatformService.BeginInvokeOnMainThread(() =>
                {
                    ShowBio = false;
                    ShowPin = true;
                    // Invoked without a null check, so the view has to assign FocusPinCallback
                    // before Init reaches PIN mode. The same applies to the biometric failure
                    // path.
                    FocusPinCallback.Invoke();
                    UpdateBusyStatus(false);
                });
                
            }
        }

        /// <summary>
        /// Async void, so callers cannot await it and its exceptions are not returned to them.
        /// After the lockout check, AuthenticateLocally reports the user's result through the
        /// callback. A false return from AuthenticateLocally itself means no callback flow started,
        /// and only the busy state is cleared.
        /// </summary>
        private async void BiometricLogin()
        {
            if(await _encryptionKeyService.CheckIsLockedForLogin((message) =>
            {
                ErrorMessage = message;
                UpdateBusyStatus(false);
            })) { return; }

            if (!_localAuthenticateService.AuthenticateLocally(async (result) =>
            {
                PlatformService.BeginInvokeOnMainThread(() =>
                {
                    ErrorMessage = string.Empty;
                    UpdateBusyStatus(true);
                });

                // A rejected or cancelled biometric check only re-enables the try-again option.
                // The flag is set directly, and UpdateBusyStatus then notifies the view through
                // TryAgainVisible.
                if (!result)
                {
                    PlatformService.BeginInvokeOnMainThread(() =>
                    {
                        _tryAgainVisible = true;
                        UpdateBusyStatus(false);
                    });
                    
                    return;
                }
                
                // Decrypts both keys without a PIN, using the device-held protection, with the
                // same null / "key-na" failure rule as the PIN path.
                var mainKey = await _encryptionKeyService.DecryptMainKey(_encryptedKeyValue1, null, _encryptedCheckValue1);
                var mainKey2 = await _encryptionKeyService.DecryptMainKey(_encryptedKeyValue2, null, _encryptedCheckValue2);

                if (mainKey == null || mainKey == "key-na" || mainKey2 == null || mainKey2 == "key-na") 
                {
                    // The flag is set before switching to PIN, so the next LoginCommand goes
                    // straight to TryWithBackupKey. BothLoginAvailable is turned off, which
                    // removes the way back to biometrics.
                    _biometricDecryptionFailed = true;

                    PlatformService.BeginInvokeOnMainThread(() =>
                    {
                        BothLoginAvailable = false;
                        _tryAgainVisible = false;
                        UpdateBusyStatus(false);
                        ShowBio = false;
                        ShowPin = true;
                        FocusPinCallback.Invoke();
                        DisplayMessage(
                            string.Format(TextProvider.GetValue("decryption_failed_try_pin"), _bioLoginType), false);
                    });
                    return;
                }

                _encryptionService.SetKey(mainKey, mainKey2);
                NavigateToMaster();

            }))
            {
                PlatformService.BeginInvokeOnMainThread(() =>
                {
                    UpdateBusyStatus(false);
                });
            }
        }

        /// <summary>
        /// Re-raises both derived properties because their getters hide them while busy.
        /// </summary>
        private void UpdateBusyStatus(bool status)
        {
            IsBusy = status;
            OnPropertyChanged(nameof(TryAgainVisible));
            OnPropertyChanged(nameof(BothLoginAvailable));
        }

        /// <summary>
        /// Async void. It starts the interaction timer and waits for the push-token update before
        /// navigating, so the token list only opens after that update completes.
        /// </summary>
        private async void NavigateToMaster()
        {
            PlatformService.SetAppInteractionEventAndTimer();
            await PlatformService.UpdatePushTokens();
            PlatformService.NavigateToOnUI(typeof(TokenListViewModel), null);
        }


        /// <summary>
        /// Deletes all encrypted cached data first, since it can no longer be read. It then stores
        /// the new key, encrypted with no PIN, as master key 1. SetKey runs before EncryptString so
        /// the check value is encrypted under the new key. Only key 1 and check value 1 are saved.
        /// </summary>
        private async Task<bool> ClearMainKeyAndCreateNewKey(string mainKeyToBeEncrypt1)
        { 
            await _localDatabaseService.DeleteEncryptedData();  //All cached data is removed here.
            
            var encryptMainKey = _encryptionKeyService.EncryptMainKeyRegisterModeOnly(mainKeyToBeEncrypt1);
            _encryptionService.SetKey(mainKeyToBeEncrypt1, null);

            var encryptCheckValue = _encryptionService.EncryptString("SAFEIDCLIENT");
 
            await _cacheDataService.SaveKeyValue(DbConstants.DnAppMasterKey1, encryptMainKey);
            await _cacheDataService.SaveKeyValue(DbConstants.DnAppLoginEncryptCheckKey1, encryptCheckValue);

            return true;
        }

    }
}
