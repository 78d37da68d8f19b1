/*
 * Runs first-time app lock setup: the user enters and confirms a PIN, skips the PIN, or adds
 * biometric unlock after creating a PIN. The two validation commands re-check one field each and
 * enable PIN creation only when both fields report valid. CreatePin repeats both checks before it
 * passes the PIN to CompleteLogin. CompleteLogin generates random main keys, stores them encrypted
 * along with encrypted check values, records the login type in the cache store and then opens the
 * token list. Init should run before a PIN is created, because the prompt shown after PIN creation
 * relies on the biometric support and type that Init reads.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Ralmefen.SafeId.Base.Database;
using Ralmefen.SafeId.Base.Helpers;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.Utils;
using Ralmefen.SafeId.Base.Validation;
namespace Ralmefen.SafeId.Base.ViewModels
{
    public class RegisterAppViewModel : BaseViewModel
    {
        /// <summary>
        /// Set only in Init and only on iOS or Android, so on any other platform it stays false and
        /// no biometric prompt follows PIN creation.
        /// </summary>
        private bool _canSupportBiometric;
        /// <summary>
        /// Name of the biometric method, read from the cache in Init and inserted into the unlock
        /// message and the post-PIN prompt texts.
        /// </summary>
        private string _bioLoginType;
        private bool _createPinEnabled;
        private bool _createPinVisible;
        private bool _showBiometricButton;
        private string _bioMetricName;
        private ValidatableObject _pin;
        private ValidatableObject _confirmPin;
        private string _bioLoginMessage;

        private readonly ILocalDatabaseService _localDatabaseService;
        private readonly ILocalAuthenticateService _localAuthenticateService;
        private readonly IEncryptionService _encriptionService;
        private readonly IEncryptionKeyService _encriptionKeyService;
        private readonly ICacheDataService _cacheDataService;

        public bool CreatePinEnabled
        {
            get { return _createPinEnabled; }
            set { _createPinEnabled = value; OnPropertyChanged(nameof(CreatePinEnabled)); }
        }

        public bool CreatePinVisible
        {
            get { return _createPinVisible; }
            set { _createPinVisible = value; OnPropertyChanged(nameof(CreatePinVisible)); }
        }

        public bool ShowBiometricButton
        {
            get { return _showBiometricButton; }
            set { _showBiometricButton = value; OnPropertyChanged(nameof(ShowBiometricButton)); }
        }

        public string BioMetricName
        {
            get { return _bioMetricName; }
            set { _bioMetricName = value; OnPropertyChanged(nameof(BioMetricName)); }
        }

        public ValidatableObject Pin
        {
            get { return _pin; }
            set { _pin = value; OnPropertyChanged(nameof(Pin)); }
        }

        public ValidatableObject ConfirmPin
        {
            get { return _confirmPin; }
            set { _confirmPin = value; OnPropertyChanged(nameof(ConfirmPin)); }
        }

        public string BioLoginMessage
        {
            get { return _bioLoginMessage; }
            set { _bioLoginMessage = value; OnPropertyChanged(nameof(BioLoginMessage)); }
        }

        public ICommand CancelPinCommand { get; private set; }
        public ICommand CreatePinCommand { get; private set; }
        public ICommand PinValidationCommand { get; private set; }
        public ICommand ConfirmPinValidationCommand { get; private set; }
        public ICommand BiometricLoginCommand { get; private set; }
        public ICommand ContinueWithoutPinCommand { get; private set; }
        public ICommand ContinueToAppCommand { get; private set; }
        public ICommand OpenRalmefenWebCommand { get; private set; }

        public ICommand ControlCreatePinCommand { get; private set; }

        /// <summary>
        /// Invoked with no null check whenever ControlCreatePinCommand receives "show", so the view
        /// has to assign it before that command runs.
        /// </summary>
        public Action FocusPinCallback { get; set; }

        public string AppVersionString { get; set; }

        public RegisterAppViewModel(ILoggerService loggerService, IPlatformService platformService, ILocalDatabaseService localDatabaseService, IEncryptionService encriptionService, IEncryptionKeyService encryptionKeyService, ILocalAuthenticateService localAuthenticateService, ICacheDataService cacheDataService, IDeviceService deviceService)
            : base(loggerService, platformService, "RegisterAppLoginVM")
        {
            _localDatabaseService = localDatabaseService;
            _localAuthenticateService = localAuthenticateService;
            _encriptionService = encriptionService;
            _encriptionKeyService = encryptionKeyService;
            _cacheDataService = cacheDataService;
            AppVersionString = deviceService.GetAppVersion();

            CancelPinCommand = new ActionCommand(() =>
            {
            });
            CreatePinCommand = new ActionCommand(async () => await CreatePin());

            // The PIN starts empty and gets a single rule built with 4, the same number that is
            // formatted into the rule's localized message.
            Pin = new ValidatableObject
            {
                Value = string.Empty
            };
            Pin.Validations.Add(new PinValidationRule(4)
            {
                ValidationMessage = string.Format(TextProvider.GetValue("valid_length_error"), 4)
            });

            ConfirmPin = new ValidatableObject
            {
                Value = string.Empty
            };
            // The delegate reads Pin.Value each time validation runs, so the confirmation is
            // compared with the current PIN rather than the PIN as it was at construction.
            ConfirmPin.Validations.Add(new ConfirmPinValidationRule(() => Pin.Value)
            {
                ValidationMessage = TextProvider.GetValue("confirm_pin_validation_error")
            });
            // "show" reveals the PIN panel and moves focus to it, and "hide" hides it. Any other
            // string, or a parameter that is not a string, is ignored.
            ControlCreatePinCommand = new ActionParamCommand((param) =>
            {
                if (param is string paramString)
                {
                    switch (paramString)
                    {
                        case "show":
                            CreatePinVisible = true;
                            FocusPinCallback();
                            break;
                        case "hide":
                            CreatePinVisible = false;
                            break;
                    }
                }
            });

            // Creation starts disabled. Each validation command re-validates only its own field,
            // while the other field's IsValid comes from that field's most recent validation.
            CreatePinEnabled = false;
            PinValidationCommand = new ActionCommand(() =>
            {
                Pin.Validate();
                ErrorMessage = Pin.Errors.FirstOrDefault() ?? string.Empty;
                CreatePinEnabled = Pin.IsValid && ConfirmPin.IsValid;
            });
            ConfirmPinValidationCommand = new ActionCommand(() =>
            {
                ConfirmPin.Validate();
                ErrorMessage = ConfirmPin.Errors.FirstOrDefault() ?? string.Empty;
                CreatePinEnabled = Pin.IsValid && ConfirmPin.IsValid;
            });

            BiometricLoginCommand = new ActionCommand(() => SetupBiometricLogon());

            // A null PIN sends CompleteLogin down its no-PIN branch, which stores the None login
            // type and turns app lock off.
            ContinueWithoutPinCommand = new ActionCommand(async () =>
            {
                IsBusy = true;
                await CompleteLogin(null);
            });

            OpenRalmefenWebCommand = new ActionCommand(async () =>
            {
                await PlatformService.OpenInBrowser("http://www.vendor.example");
            });

            ContinueToAppCommand = new ActionCommand(() => NavigateToMaster());

            ErrorMessage = String.Empty;
        }

        /// <summary>
        /// Reads biometric support (mobile platforms only) and the biometric type from the cache,
        /// builds the unlock message from the localized prefix plus that type, and clears the busy
        /// flag.
        /// </summary>
        public void Init()
        {
            if (PlatformService.IsIOS() || PlatformService.IsAndroid())
            {
                _canSupportBiometric = _cacheDataService.GetCanSupportLocalAuthentication();
            }
            _bioLoginType = _cacheDataService.GetBioLoginType();
            BioLoginMessage = TextProvider.GetValue("unlock_with") + " " + _bioLoginType;
            IsBusy = false;
        }

        /// <summary>
        /// Marks the view model busy and starts local authentication. On success the callback saves
        /// the Both login type and the biometric-enabled flag before navigating. On failure it only
        /// clears busy, which leaves the user on this screen.
        /// </summary>
        private void SetupBiometricLogon()
        {
            IsBusy = true;
            ErrorMessage = string.Empty;
            _localAuthenticateService.AuthenticateLocally(async (result) =>
            {
                if (result)
                {
                    await _cacheDataService.SaveKeyValue(DbConstants.DnAppLoginTypeKey, DbConstants.LoginTypeBoth).ConfigureAwait(true);
                    await _cacheDataService.SaveKeyValue(DbConstants.DnBiometricAuthSetup, DbConstants.BiometricEnabled).ConfigureAwait(true);
                    NavigateToMaster();
                }
                else
                {
                    IsBusy = false;
                }
            });
        }

        /// <summary>
        /// Validates the PIN first and the confirmation second, showing only the first error of the
        /// first field that fails. Busy stays set on success because CompleteLogin either navigates
        /// or reports its own failure.
        /// </summary>
        private async System.Threading.Tasks.Task CreatePin()
        {
            IsBusy = true;
            ErrorMessage = string.Empty;
            if (!Pin.Validate())
            {
                ErrorMessage = Pin.Errors.FirstOrDefault() ?? string.Empty;
                IsBusy = false;
            }
            else if (!ConfirmPin.Validate())
            {
                ErrorMessage = ConfirmPin.Errors.FirstOrDefault() ?? string.Empty;
                IsBusy = false;
            }
            else
            {
                await CompleteLogin(Pin.Value);
            }
        }

        private async System.Threading.Tasks.Task CompleteLogin(string pin)
        {
            // For example, a GUID's 36-character text becomes 36 UTF-8 bytes, which Base64 encodes
            // as a 48-character key.
            var guid = Guid.NewGuid().ToString();
            var mainKeyToBeEncrypt = Convert.ToBase64String(Encoding.UTF8.GetBytes(guid));
            // The key is encrypted with the PIN, which may be null. An empty result stops the
            // method before anything is saved.
            var encodedMainKey = _encriptionKeyService.EncryptMainKeyRegisterModeOnly(mainKeyToBeEncrypt, pin);
            if (string.IsNullOrEmpty(encodedMainKey))
            {
                ErrorMessage = TextProvider.GetValue("main_key_encryption_failed");
                IsBusy = false;
                return;
            }

            // The plain key is loaded into the encryption service so that the fixed constant can
            // be encrypted into a check value, which is then saved next to the encoded key.
            _encriptionService.SetKey(mainKeyToBeEncrypt);
            var encryptCheckValue = _encriptionService.EncryptString("SAFEIDCLIENT");
            await _cacheDataService.SaveKeyValue(DbConstants.DnAppMasterKey1, encodedMainKey);
            await _cacheDataService.SaveKeyValue(DbConstants.DnAppLoginEncryptCheckKey1, encryptCheckValue);
            // In the PIN path each failed encryption returns early with the same message, and the
            // values saved before that step stay stored.
            if (!string.IsNullOrEmpty(pin))
            {
                // A second copy of the first main key, encrypted with the PIN, is saved as its
                // backup.
                var encryptedMainKey = _encriptionKeyService.EncryptBackupKeyWithPIN(mainKeyToBeEncrypt, pin);
                if (string.IsNullOrEmpty(encryptedMainKey))
                {
                    ErrorMessage = TextProvider.GetValue("main_key_encryption_failed");
                    IsBusy = false;
                    return;
                }

                await _cacheDataService.SaveKeyValue(DbConstants.DnAppBackupMasterKey1, encryptedMainKey);

                var guid2 = Guid.NewGuid().ToString();
                var mainKeyToBeEncrypt2 = Convert.ToBase64String(Encoding.UTF8.GetBytes(guid2));
                // The second main key is made the same way as the first, but the extra true
                // argument changes how the key service encrypts it.
                var encodedMainKey2 = _encriptionKeyService.EncryptMainKeyRegisterModeOnly(mainKeyToBeEncrypt2, pin, true);
                if (string.IsNullOrEmpty(encodedMainKey2))
                {
                    ErrorMessage = TextProvider.GetValue("main_key_encryption_failed");
                    IsBusy = false;
                    return;
                }

                await _cacheDataService.SaveKeyValue(DbConstants.DnAppMasterKey2, encodedMainKey2);

                var encryptedMainKey2 = _encriptionKeyService.EncryptBackupKeyWithPIN(mainKeyToBeEncrypt2, pin);
                if (string.IsNullOrEmpty(encryptedMainKey2))
                {
                    ErrorMessage = TextProvider.GetValue("main_key_encryption_failed");
                    IsBusy = false;
                    return;
                }

                await _cacheDataService.SaveKeyValue(DbConstants.DnAppBackupMasterKey2, encryptedMainKey2);

                // Both plain keys are loaded together, and the check value is encrypted with the
                // true flag into its own slot, separate from the first check value.
                _encriptionService.SetKey(mainKeyToBeEncrypt, mainKeyToBeEncrypt2);
                var encryptCheckValue2 = _encriptionService.EncryptString("SAFEIDCLIENT", true);
                await _cacheDataService.SaveKeyValue(DbConstants.DnAppLoginEncryptCheckKey2, encryptCheckValue2);

                // Only a hash of the PIN is stored. The creation date goes directly to the local
                // database as a date string rather than through the cache service.
                var pinHash = StringCipher.GetHash(pin);
                await _cacheDataService.SaveKeyValue(DbConstants.DnAppHashedPinKey, pinHash);
                await _localDatabaseService.AddKeyValuePair("pin_created_date", DateTime.Now.Date.ToString());

                await _cacheDataService.SaveKeyValue(DbConstants.DnAppLoginTypeKey, DbConstants.LoginTypePin);

                // App lock is turned on before the biometric offer, so it stays on whichever
                // answer the user gives.
                PlatformService.AppLockEnabled = true;

                if (_canSupportBiometric)
                {
                    // Yes shows the biometric button and starts authentication, and No navigates
                    // straight away. The return that follows skips the navigation at the end of
                    // the method, so navigation happens only inside the callback.
                    PlatformService.DisplayYesNo(string.Format(TextProvider.GetValue("try_biometric_logon"), _bioLoginType),
                     string.Format(TextProvider.GetValue("can_enable_biometric_logon_as_well"), _bioLoginType), (result) =>
                     {
                         if (result)
                         {
                             ShowBiometricButton = true;
                             SetupBiometricLogon();
                         }
                         else
                         {
                             NavigateToMaster();
                         }
                     }, "Yes", "No");
                    return;
                }
            }
            else
            {
                // Without a PIN the None login type is stored, app lock is turned off, and control
                // falls through to the navigation below.
                await _cacheDataService.SaveKeyValue(DbConstants.DnAppLoginTypeKey, DbConstants.LoginTypeNone);
                PlatformService.AppLockEnabled = false;
            }

            NavigateToMaster();
        }

        /// <summary>
        /// Used by every successful path in this class. It opens the token list by passing its view
        /// model type to the platform service.
        /// </summary>
        private void NavigateToMaster()
        {
            PlatformService.NavigateToOnUI(typeof(TokenListViewModel));
        }
    }
}
