/*
 * Drives a settings screen for app lock, PIN and biometric options, plus theme choice and
 * navigation to other pages. LoadDataAsync reads the stored login type, PIN hash, encrypted key
 * material and token list into private fields, and UpdateUIMode turns them into toggles and cards.
 * Lock or PIN changes first pass a PIN check in VerifyPinForAction or a biometric check through
 * OpenBiometricVerification, and the pending _pinVerifyRequest or _bioVerifyRequest decides what
 * follows. SaveChangesToLockSettings and SaveChangesOfPinSettings then re-encrypt the in-memory
 * main keys and write them through the cache service. When a SettingsAction is supplied, these
 * flows end by storing its policy and navigating back.
 */
using System;
using Ralmefen.SafeId.Base.Database;
using Ralmefen.SafeId.Base.Helpers;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Models;
using Ralmefen.SafeId.Base.Utils;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.Validation;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Ralmefen.SafeId.Base.ViewModels
{
    /// <summary>
    /// Keeps the stored lock state (login type, PIN hash, encrypted keys) in private fields loaded
    /// by LoadDataAsync and exposes the toggles and card flags the view binds to. Many backing
    /// fields are written directly, followed by a manual OnPropertyChanged call, so the property
    /// setters and the rules they run are bypassed.
    /// </summary>
    public class SettingsHomeViewModel : BaseViewModel
    {
        #region Enums
        /// <summary>
        /// Selects what VerifyBioForAction does after a successful biometric check.
        /// RequestBioVerification stores the value before it prompts. None is the field's default,
        /// and no branch runs for it.
        /// </summary>
        public enum BioVerifyRequest
        {
            None,
            ForEnable,
            ForDisable,
            ForPinReset
        }

        /// <summary>
        /// Selects what VerifyPinForAction does once the hash of the entered PIN matches the stored
        /// one. That method branches on AppLockUpdate and PinImprovements.
        /// </summary>
        public enum PinVerifyRequest
        {
            None,
            AppLockUpdate,
            PinImprovements,
            VerifyForAddToken
        }
        #endregion Enums

        private readonly ILocalDatabaseService _localDatabaseService;
        private readonly IEncryptionService _encryptionService;
        private readonly IEncryptionKeyService _encryptionKeyService;
        private readonly IAsyncTaskErrorHandler _asyncTaskErrorHandler;
        private readonly ILocalAuthenticateService _localAuthenticationService;
        private readonly ICacheDataService _cacheDataService;
        /// <summary>
        /// Edited in place by UpdateUIStyleChange and serialized to the database by SaveUIStyle. It
        /// starts from the platform's settings, or from a fresh instance when those are null.
        /// </summary>
        private AppUiSettings _appUiSettings;

        //Lock, PIN and Bio state info
        private string _hashedPinValue;
        /// <summary>
        /// Loaded by LoadDataAsync. _encryptedCheckValue2 is passed with _encryptedKeyValue2 to
        /// DecryptMainKey, and both check values are regenerated whenever a PIN is saved.
        /// </summary>
        private string _encryptedCheckValue1;
        private string _encryptedCheckValue2;
        private string _encryptedKeyValue2;
        /// <summary>
        /// Holds one of the DbConstants login types as last stored. UpdateUIMode maps Both to PIN
        /// and biometrics on, Pin to PIN only, and any other value to both off.
        /// </summary>
        private string _appLoginType;
        /// <summary>
        /// True when any owner token has an unlock mode other than None, or when the token list was
        /// null. It blocks removing the PIN, and it keeps the biometric setup in place when
        /// biometrics are turned off.
        /// </summary>
        private bool _anyTokenRequiesThePin;
        private string _bioLoginType;
        /// <summary>
        /// Toggle values captured by RequestSaveLockSettings before the displayed toggles are
        /// reverted. After the PIN is verified, SaveChangesToLockSettings compares them with
        /// _appLoginType.
        /// </summary>
        private bool _appPinLockRequestedStatus;
        private bool _appBioLockRequestedStatus;
        /// <summary>
        /// May be null. When set, the screen runs the steps it asks for (first PIN creation, PIN
        /// policy update, biometric enable) and finishes by saving its Policy and navigating back.
        /// </summary>
        private SettingsAction _settingsAction;
        private PinVerifyRequest _pinVerifyRequest;
        private BioVerifyRequest _bioVerifyRequest;

        //Visibility states
        private bool _appLockCardVisible;
        private bool _changePinCardVisible;
        private bool _changeOrResetPINVisible;
        private bool _pinVerifyCardVisible;
        private bool _pinManageCardVisible;
        private bool _bioValidateCardVisible;
        /// <summary>
        /// Set while the PIN is being reset after a biometric check, so EditPinMode turns false and
        /// the current PIN is neither asked for nor checked.
        /// </summary>
        private bool _disableEditPinModeForReset;

        //View binding properties
        private bool _appPinLockEnabled;
        private bool _appBioLockEnabled;
        private string _currentPin;
        private ValidatableObject _pin;
        private ValidatableObject _confirmPin;


        /// <summary>
        /// Wires every command to its handler. Pin must exist before CreatePinValidationObject
        /// runs, because that method clears and refills Pin.Validations. The policy comes from the
        /// settings action when one is given, otherwise from the platform's active policy.
        /// </summary>
        public SettingsHomeViewModel(
                        IEncryptionService encryptionService,
                        IEncryptionKeyService encryptionKeyService,
                        ILocalDatabaseService localDatabaseService,
                        ILocalAuthenticateService localAuthenticateService,
                        IAsyncTaskErrorHandler asyncTaskErrorHandle,
                        ILoggerService loggerService,
                        IPlatformService platformService,
                        IDeviceService deviceService,
                        ICacheDataService cacheDataService,
                        AnalyticsOptionsViewModel analyticsOptionsViewModel,
                        SettingsAction settingsAction
                            ) : base(loggerService, platformService, "SettingsVM")
        {
            _localDatabaseService = localDatabaseService;
            _encryptionService = encryptionService;
            _encryptionKeyService = encryptionKeyService;
            _localAuthenticationService = localAuthenticateService;
            _asyncTaskErrorHandler = asyncTaskErrorHandle;
            _settingsAction = settingsAction;
            _cacheDataService = cacheDataService;
            AnalyticsOptionsViewModel = analyticsOptionsViewModel;
            // Exceptions reported by the async task handler go to TaskException, which shows a
            // generic message and logs the exception.
            _asyncTaskErrorHandler.ExceptionCallback = TaskException;

            AppVersionString = deviceService.GetAppVersion();

            Pin = new ValidatableObject { Value = string.Empty };
            // Changing the PIN from the change-or-reset choice closes that choice before the
            // change card opens.
            ShowChangePINCommand = new ActionCommand(() =>
            {
                ChangeOrResetPINVisible = false;
                ShowPinCardForUpdatePin();
            });

            CardItemClickedCommand = new ActionParamCommand(param =>
            {
                CardClicked(param);
            });

            HidePopupCommand = new ActionCommand(HidePopup);

            UpdateUIStyleCommand = new ActionParamCommand(param =>
            {
                UpdateUIStyleChange(param);
            });


            VerifyPinForActionCommand = new ActionCommand(VerifyPinForAction);
            HideAppLockSettingsCardCommand = new ActionCommand(() =>
            {
                AppLockCardVisible = false;
            });
            VerifyBioForActionCommand = new ActionCommand(OpenBiometricVerification);

            // A PIN reset starts with a biometric check. VerifyBioForAction opens the create-PIN
            // card only once the second main key is available in memory.
            ShowResetPinCommand = new ActionCommand(() =>
            {
                RequestBioVerification(BioVerifyRequest.ForPinReset);
            });

            // The PIN save is the only async command. It awaits UpdatePinSettings, which validates
            // the input and then re-encrypts the keys.
            SavePinChangesCommand = new AsyncCommand(UpdatePinSettings);
            SaveAppLockSettingsCommand = new ActionCommand(RequestSaveLockSettings);

            ThemeSelectVisible = false;
            _appUiSettings = platformService.AppUiSettings ?? new AppUiSettings();

            CurrentPin = string.Empty;
            CreatePinValidationObject(settingsAction?.Policy ?? platformService.ActivePolicy);

            ConfirmPin = new ValidatableObject { Value = string.Empty };
            // The rule reads Pin.Value through a lambda at validation time, so the confirmation is
            // compared with whatever the new PIN field holds at that moment, not with its value at
            // construction.
            ConfirmPin.Validations.Add(new ConfirmPinValidationRule(() => Pin.Value) { ValidationMessage = TextProvider.GetValue("confirm_pin_validation_error") });

            PinValidationCommand = new ActionCommand(() =>
            {
                Pin.Validate();
            });

            // Clears any earlier error before validating again, so a stale message does not stay
            // next to a corrected confirmation.
            ConfirmPinValidationCommand = new ActionCommand(() =>
            {
                ErrorMessage = string.Empty;
                ConfirmPin.Validate();
            });

        }


        public AnalyticsOptionsViewModel AnalyticsOptionsViewModel { get; private set; }

        public string AppVersionString { get; set; }

        public bool ThemeSelectVisible { get; set; }

        #region App Lock States

        public bool AppLockCardVisible
        {
            get => _appLockCardVisible;
            set
            {
                _appLockCardVisible = value;
                OnPropertyChanged("AppLockCardVisible");
            }
        }

        #endregion App Lock States

        #region Pin Change States

        public bool ChangePinCardVisible
        {
            get => _changePinCardVisible;
            set
            {
                _changePinCardVisible = value;
                OnPropertyChanged("ChangePinCardVisible");
            }
        }

        public bool ChangeOrResetPINVisible
        {
            get => _changeOrResetPINVisible;
            set
            {
                _changeOrResetPINVisible = value;
                OnPropertyChanged("ChangeOrResetPINVisible");
            }
        }

        public bool PinVerifyCardVisible
        {
            get => _pinVerifyCardVisible;
            set
            {
                _pinVerifyCardVisible = value;
                OnPropertyChanged("PinVerifyCardVisible");
            }
        }

        public bool PinManageCardVisible
        {
            get => _pinManageCardVisible;
            set
            {
                _pinManageCardVisible = value;
                OnPropertyChanged("PinManageCardVisible");
            }
        }

        public bool BioValidateCardVisible
        {
            get => _bioValidateCardVisible;
            set
            {
                _bioValidateCardVisible = value;
                OnPropertyChanged("BioValidateCardVisible");
            }
        }

        public string BiometricGuideText { get; set; }

        public string PinCardTitle { get; set; }

        public string BioCardTitle { get; set; }

        public string PinCardButtonText { get; set; }

        /// <summary>
        /// True only when a PIN hash is stored and no reset is in progress. In this mode
        /// UpdatePinSettings requires and checks the current PIN, and CardClicked offers a change
        /// instead of a create. For example, once a biometric reset starts,
        /// _disableEditPinModeForReset is true, so this is false even though a hash is stored.
        /// </summary>
        public bool EditPinMode
        {
            get
            {
                return !_disableEditPinModeForReset && !string.IsNullOrEmpty(_hashedPinValue);
            }
        }

        #endregion Pin Change States

        public bool AppBiometicSupported { get; set; }
        public bool AppBiometicEnabled { get; set; }

        /// <summary>
        /// The setter runs UpdatePinLockModeDisplay only when the value really changes, and that
        /// method may turn the value straight back on.
        /// </summary>
        public bool AppPinLockEnabled
        {
            get => _appPinLockEnabled;
            set
            {
                if (value != _appPinLockEnabled)
                {
                    _appPinLockEnabled = value;
                    UpdatePinLockModeDisplay();
                }
            }
        }

        /// <summary>
        /// UpdateBioLockModeDisplay refuses to turn biometrics on while the PIN toggle is off.
        /// </summary>
        public bool AppBioLockEnabled
        {
            get => _appBioLockEnabled;
            set
            {
                if (value != _appBioLockEnabled)
                {
                    _appBioLockEnabled = value;
                    UpdateBioLockModeDisplay();
                }
            }
        }

        /// <summary>
        /// Display texts for each PIN policy rule. CreatePinValidationObject sets them, leaving a
        /// text empty when the policy does not use that rule, and the Show...Card methods raise
        /// their change notifications.
        /// </summary>
        public string PinLengthValidationRule { get; set; }
        public string PinNumbersValidationRule { get; set; }
        public string PinLowerValidationRule { get; set; }
        public string PinUpperValidationRule { get; set; }
        public string PinSpecialValidationRule { get; set; }
        public string PinSeqValidationRule { get; set; }
        public string PinPairsValidationRule { get; set; }

        public string CurrentPin
        {
            get => _currentPin;
            set
            {
                _currentPin = value;
                OnPropertyChanged("CurrentPin");
            }
        }

        public ValidatableObject Pin
        {
            get => _pin;
            set
            {
                _pin = value;
                OnPropertyChanged("Pin");
            }
        }

        public ValidatableObject ConfirmPin
        {
            get => _confirmPin;
            set
            {
                _confirmPin = value;
                OnPropertyChanged("ConfirmPin");
            }
        }

        public ICommand ShowChangePINCommand { get; set; }
        public ICommand SaveAppLockSettingsCommand { get; set; }

        public ICommand PinValidationCommand { get; private set; }
        public ICommand ConfirmPinValidationCommand { get; private set; }

        public ICommand HideAppLockSettingsCardCommand { get; private set; }
        public IAsyncCommand SavePinChangesCommand { get; private set; }
        public ICommand CardItemClickedCommand { get; set; }
        public ICommand HidePopupCommand { get; set; }
        public ICommand VerifyPinForActionCommand { get; private set; }
        public ICommand VerifyBioForActionCommand { get; private set; }
        public ICommand ShowResetPinCommand { get; private set; }

        /// <summary>
        /// Set UI look and feel toggle flags
        /// </summary>
        public ICommand UpdateUIStyleCommand { get; set; }

        #region All the logic of the settings

        /// <summary>
        /// Shows a generic error and logs the exception under this view model's tag.
        /// </summary>
        void TaskException(Exception ex)
        {
            ErrorMessage = TextProvider.GetValue("error_occured");
            LoggerService.Error(Tag, ex);
        }

        public async void OnBack()
        {
            await PlatformService.NavigateFromAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// Reads all the stored lock state that the other methods rely on. Several awaits use
        /// ConfigureAwait(false), so the rest of the method may continue off the UI thread. For
        /// that reason the property notifications and UpdateUIMode are posted to the main thread at
        /// the end. It always returns true.
        /// </summary>
        protected override async Task<bool> LoadDataAsync(bool force = false)
        {
            _appLoginType = await _cacheDataService.GetAppLoginType().ConfigureAwait(false);

            AppBiometicEnabled = await _cacheDataService.GetBiometricAuthSetup();

            _encryptedKeyValue2 = await _cacheDataService.GetAppMasterKey2();

            _encryptedCheckValue1 = await _cacheDataService.GetAppLoginEncryptCheckKey1().ConfigureAwait(false);

            _encryptedCheckValue2 = await _cacheDataService.GetAppLoginEncryptCheckKey2().ConfigureAwait(false);

            _hashedPinValue = await _cacheDataService.GetAppHashedPin().ConfigureAwait(false);

            // A null token list is treated as if some token needs the PIN.
            var ownerTokens = await _cacheDataService.GetTokenList(false).ConfigureAwait(false);
            if (ownerTokens == null)
            {
                _anyTokenRequiesThePin = true;
            }
            else
            {
                _anyTokenRequiesThePin = ownerTokens.Any(i => i.TkAuth != UnlockMode.None);
            }

            _bioLoginType = _cacheDataService.GetBioLoginType();
            BiometricGuideText = string.Format(
                                    TextProvider.GetValue("biomtric_lock_guide_message"),
                                    _bioLoginType);

            //for bio
            if (PlatformService.IsAndroid() || PlatformService.IsIOS())
            {
                // Biometric support is read only on Android and iOS. On other platforms
                // AppBiometicSupported keeps its default of false.
                AppBiometicSupported = _cacheDataService.GetCanSupportLocalAuthentication();
            }

            //update UI
            PlatformService.BeginInvokeOnMainThread(() =>
            {
                OnPropertyChanged("AppBiometicSupported");
                UpdateUIMode();
            });

            return true;
        }


   
        /// <summary>
        /// Resets the toggles from the stored login type, discarding unsaved toggle edits. It
        /// writes the backing fields directly so the setter rules do not run, and it syncs
        /// PlatformService.AppLockEnabled with the PIN toggle. It then either prompts to change an
        /// expired PIN or, when a settings action is present, starts its next step. It runs after
        /// loading, after a PIN save and each time the lock card opens.
        /// </summary>
        private void UpdateUIMode()
        {
            if (_appLoginType == DbConstants.LoginTypeBoth)
            {
                _appPinLockEnabled = true;
                _appBioLockEnabled = true;
            }
            else if (_appLoginType == DbConstants.LoginTypePin)
            {
                _appPinLockEnabled = true;
                _appBioLockEnabled = false;
            }
            else
            {
                _appPinLockEnabled = false;
                _appBioLockEnabled = false;
            }

            _disableEditPinModeForReset = false;
            OnPropertyChanged("AppPinLockEnabled");
            OnPropertyChanged("AppBioLockEnabled");
            OnPropertyChanged("EditPinMode");
            OnPropertyChanged("BiometricGuideText");

            // The menu is refreshed only when the platform flag actually differs.
            if (PlatformService.AppLockEnabled != _appPinLockEnabled)
            {
                PlatformService.AppLockEnabled = _appPinLockEnabled;
                PlatformService.UpdateMenuForLockItem();
            }

            // An expired PIN takes priority over any settings action steps. Answering Yes opens
            // the change-PIN card.
            if (PlatformService.IsPinExpired)
            {
                PlatformService.DisplayYesNo(TextProvider.GetValue("pin_expired"),
                    TextProvider.GetValue("pin_expired_msg"),
                (result) =>
                {
                    if (result)
                    {
                        ShowPinCardForUpdatePin();
                    }
                }, "Yes", "No");
            }
            else
            {
                if (_settingsAction != null)
                {
                    // The order matters. No stored hash means no PIN exists yet, so creation comes
                    // before any policy check. With a PIN and PinUpdateRequired, the current PIN
                    // is verified against the new policy. Otherwise only the biometric step
                    // remains.
                    if (string.IsNullOrEmpty(_hashedPinValue))
                    {
                        //that means first time PIN creation,
                        ShowPinCardForEnablePin();
                    }
                    else if (_settingsAction.PinUpdateRequired)
                    {
                        // VerifyPinForAction reads this request and runs the policy check once the
                        // PIN matches.
                        PinCardTitle = TextProvider.GetValue("verify_pin");
                        _pinVerifyRequest = PinVerifyRequest.PinImprovements;
                        PinVerifyCardVisible = true;
                        PinCardButtonText = TextProvider.GetValue("verify");
                        OnPropertyChanged("PinCardTitle");
                        OnPropertyChanged("PinCardButtonText");
                    }
                    else
                    {
                        RequestBioVerification(BioVerifyRequest.ForEnable);
                    }
                }
            }
        }


        /// <summary>
        /// Validates the new PIN against the policy rules and the confirmation. In edit mode it
        /// then requires the current PIN, checks its hash against the stored one, and rejects a new
        /// PIN equal to the current one. Each failure clears IsBusy and returns before anything is
        /// saved. For example, with a stored hash of 1234, a current entry of 1234 and a new entry
        /// of 1234, the hash check passes but the same-PIN rule stops the save.
        /// </summary>
        private async Task UpdatePinSettings()
        {
            IsBusy = true;
            ErrorMessage = string.Empty;
            if (!Pin.Validate())
            {
                IsBusy = false;
                return;
            }

            if (!ConfirmPin.Validate())
            {
                IsBusy = false;
                return;
            }

            if (EditPinMode)
            {
                if (string.IsNullOrEmpty(CurrentPin))
                {
                    ErrorMessage = TextProvider.GetValue("current_pin_required");
                    IsBusy = false;
                    return;
                }

                if (StringCipher.GetHash(CurrentPin) != _hashedPinValue)
                {
                    ErrorMessage = TextProvider.GetValue("invalid_pin");
                    IsBusy = false;
                    return;
                }

                if (Pin.Value == CurrentPin)
                {
                    ErrorMessage = TextProvider.GetValue("new_pin_cannot_be_same");
                    IsBusy = false;
                    return;
                }
            }

            // ConfigureAwait(true) resumes on the captured context, so IsBusy and the reset flag
            // are set back there. Clearing _disableEditPinModeForReset ends a reset flow.
            await SaveChangesOfPinSettings(Pin.Value).ConfigureAwait(true);
            IsBusy = false;
            _disableEditPinModeForReset = false;
        }

        /// <summary>
        /// Keeps the rule that biometrics need the PIN. Switching the PIN off while biometrics are
        /// on is reversed at once, and an explanation is shown. Writing the field rather than the
        /// property avoids re-entering this method.
        /// </summary>
        private void UpdatePinLockModeDisplay()
        {
            ErrorMessage = string.Empty;
            if (!_appPinLockEnabled && _appBioLockEnabled)
            {
                _appPinLockEnabled = true;
                OnPropertyChanged("AppPinLockEnabled");
                ErrorMessage = string.Format(TextProvider.GetValue("cannot_disable_pin_when_biometric_using"), _bioLoginType);
            }
        }

        /// <summary>
        /// The mirror rule: biometrics cannot be switched on while the PIN is off. The toggle is
        /// turned back off, with a message naming the biometric type.
        /// </summary>
        private void UpdateBioLockModeDisplay()
        {
            ErrorMessage = string.Empty;
            if (_appBioLockEnabled && !_appPinLockEnabled)
            {
                _appBioLockEnabled = false;
                OnPropertyChanged("AppBioLockEnabled");
                ErrorMessage = string.Format(TextProvider.GetValue("cannot_use_biometric_without_pin"), _bioLoginType);
            }
        }


        /// <summary>
        /// Captures the requested toggles, then reverts each toggle that differs from the stored
        /// login type, so the view shows the stored state until the PIN is verified. For example,
        /// with Both stored and biometrics turned off by the user, turnOffPin is false and
        /// bioChange is true. The bio toggle flips back on, while _appBioLockRequestedStatus stays
        /// false for SaveChangesToLockSettings.
        /// </summary>
        private void RequestSaveLockSettings()
        {
            _appPinLockRequestedStatus = _appPinLockEnabled;
            _appBioLockRequestedStatus = _appBioLockEnabled;
            // Despite its name, turnOffPin is true whenever the PIN toggle disagrees with the
            // stored type in either direction: a stored type other than None with the toggle off,
            // or None stored with the toggle on.
            bool turnOffPin = (_appLoginType != DbConstants.LoginTypeNone && !_appPinLockEnabled) || (_appLoginType == DbConstants.LoginTypeNone && _appPinLockEnabled);
            // bioChange is true when the bio toggle disagrees with whether the stored type is
            // Both.
            bool bioChange = (_appLoginType == DbConstants.LoginTypeBoth && !_appBioLockEnabled) || (_appLoginType != DbConstants.LoginTypeBoth && _appBioLockEnabled);

            if (turnOffPin)
            {
                _appPinLockEnabled = !_appPinLockEnabled;
            }

            if (bioChange)
            {
                _appBioLockEnabled = !_appBioLockEnabled;
            }

            PinCardTitle = TextProvider.GetValue("verify_pin");
            // The PIN card is shown even when neither toggle changed. In that case
            // SaveChangesToLockSettings just closes the lock card.
            _pinVerifyRequest = PinVerifyRequest.AppLockUpdate;
            PinVerifyCardVisible = true;
            PinCardButtonText = TextProvider.GetValue("verify");
            OnPropertyChanged("PinCardTitle");
            OnPropertyChanged("PinCardButtonText");
            OnPropertyChanged("AppPinLockEnabled");
            OnPropertyChanged("AppBioLockEnabled");
        }

        /// <summary>
        /// Stores the request for VerifyBioForAction, shows the biometric card with a title for
        /// that request, and starts the platform prompt at once. None leaves the previous title in
        /// place.
        /// </summary>
        private void RequestBioVerification(BioVerifyRequest request)
        {
            _bioVerifyRequest = request;
            BioValidateCardVisible = true;
            switch (request)
            {
                case BioVerifyRequest.ForEnable:
                    BioCardTitle = string.Format(TextProvider.GetValue("bio_title_for_enable"), _bioLoginType);
                    break;
                case BioVerifyRequest.ForDisable:
                    BioCardTitle = string.Format(TextProvider.GetValue("bio_title_for_disable"), _bioLoginType);
                    break;
                case BioVerifyRequest.ForPinReset:
                    BioCardTitle = string.Format(TextProvider.GetValue("bio_title_for_pinreset"), _bioLoginType);
                    break;
            }

            OnPropertyChanged("BioCardTitle");
            OpenBiometricVerification();
        }

        /// <summary>
        /// Also bound to VerifyBioForActionCommand, so the check can be started again from the
        /// card. A failed or cancelled check returns without changing anything and leaves the card
        /// open.
        /// </summary>
        private void OpenBiometricVerification()
        {
            _localAuthenticationService.AuthenticateLocally(async result =>
            {
                if (!result) return;

                await VerifyBioForAction();
            });
        }

        /// <summary>
        /// Compares the hash of CurrentPin with the stored hash, then runs the pending request. The
        /// verify card closes at the end unless the PIN is wrong or a biometric step has been
        /// started.
        /// </summary>
        private async void VerifyPinForAction()
        {
            ErrorMessage = string.Empty;
            if (StringCipher.GetHash(CurrentPin) != _hashedPinValue)
            {
                ErrorMessage = TextProvider.GetValue("invalid_pin");
                return;
            }
            else
            {
                if (_pinVerifyRequest == PinVerifyRequest.AppLockUpdate)
                {
                    await SaveChangesToLockSettings(CurrentPin).ConfigureAwait(true);
                }
                else if (_pinVerifyRequest == PinVerifyRequest.PinImprovements)
                {
                    // Rebuilds the rules from the new policy and validates the unchanged current
                    // PIN against them. If it fails, the change-PIN card opens so a compliant PIN
                    // can be chosen, and SaveChangesOfPinSettings finishes the settings action
                    // after that save.
                    CreatePinValidationObject(_settingsAction.Policy);
                    Pin.Value = CurrentPin; //same pin just nee to validate

                    if (Pin.Validate())
                    {
                        if (_settingsAction.BiometricUpdateRequired)
                        {
                            RequestBioVerification(BioVerifyRequest.ForEnable);
                            return;
                        }
                        else
                        {
                            //in this case just update policy
                            var key2 = await _encryptionKeyService.DecryptMainKey(_encryptedKeyValue2, CurrentPin, _encryptedCheckValue2).ConfigureAwait(true);
                            // The second main key is decrypted with the current PIN and set beside
                            // the current first key. A null or "key-na" result is skipped without
                            // an error, and the policy is still saved.
                            if (key2 != null && key2 != "key-na")
                            {
                                _encryptionService.SetKey(_encryptionService.GetKey(), key2);
                            }
                            // Stores the policy as JSON, makes it active, restarts the interaction
                            // timer and leaves the screen.
                            await _localDatabaseService.AddKeyValuePair(DbConstants.ActivePolicyKey, JsonConvert.SerializeObject(_settingsAction.Policy)).ConfigureAwait(true);
                            PlatformService.ActivePolicy = _settingsAction.Policy;
                            PlatformService.SetAppInteractionEventAndTimer();
                            await PlatformService.NavigateFromAsync();
                        }
                    }
                    else
                    {
                        ShowPinCardForUpdatePin();
                    }
                }
            }

            PinVerifyCardVisible = false;
        }

        /// <summary>
        /// Runs after a successful biometric check for the pending request, then closes the
        /// biometric and lock cards on the main thread. The ConfigureAwait(false) calls may leave
        /// it off the UI thread, which is why UI work is posted. The reset path returns early on
        /// failure and leaves the cards open.
        /// </summary>
        private async Task VerifyBioForAction()
        {
            if (_bioVerifyRequest == BioVerifyRequest.ForEnable)
            {
                // With a settings action, enabling biometrics records the setup and saves the
                // policy but leaves the login type as it is. Without one, the login type becomes
                // Both.
                if (_settingsAction != null)
                {
                    //this is he case where we need to enable bio after complete the steps required
                    await _cacheDataService.SaveKeyValue(DbConstants.DnBiometricAuthSetup, DbConstants.BiometricEnabled).ConfigureAwait(false);
                    await _localDatabaseService.AddKeyValuePair(DbConstants.ActivePolicyKey, JsonConvert.SerializeObject(_settingsAction.Policy)).ConfigureAwait(false);
                    PlatformService.ActivePolicy = _settingsAction.Policy;
                    PlatformService.SetAppInteractionEventAndTimer();

                    PlatformService.BeginInvokeOnMainThread(async () =>
                    {
                        await PlatformService.NavigateFromAsync();
                    });
                }
                else
                {
                    await _cacheDataService.SaveKeyValue(DbConstants.DnBiometricAuthSetup, DbConstants.BiometricEnabled).ConfigureAwait(false);
                    _appLoginType = DbConstants.LoginTypeBoth;
                    await _cacheDataService.SaveKeyValue(DbConstants.DnAppLoginTypeKey, _appLoginType).ConfigureAwait(false);
                    _appBioLockEnabled = true;
                }

                AppBiometicEnabled = true;
            }
            else if (_bioVerifyRequest == BioVerifyRequest.ForDisable)
            {
                // Disabling biometrics sets the login type to Pin if the PIN toggle is on,
                // otherwise to None.
                _appLoginType = _appPinLockEnabled ? DbConstants.LoginTypePin : DbConstants.LoginTypeNone;
                await _cacheDataService.SaveKeyValue(DbConstants.DnAppLoginTypeKey, _appLoginType).ConfigureAwait(false);
                // The biometric setup entry is written with null, and AppBiometicEnabled cleared,
                // only when no token needs the PIN. Otherwise both are left as they were.
                if (!_anyTokenRequiesThePin)
                {
                    //app level login is not required. No one use the useType
                    await _cacheDataService.SaveKeyValue(DbConstants.DnBiometricAuthSetup, null, true).ConfigureAwait(false);
                    AppBiometicEnabled = false;
                }
                _appBioLockEnabled = false;
            }
            else if (_bioVerifyRequest == BioVerifyRequest.ForPinReset)
            {
                //need to decrypt MainKey2 as it was encrypted using bio key
                if (string.IsNullOrEmpty(_encryptionService.GetKey2()))
                {
                    // When the second main key is not in memory, it is decrypted from storage with
                    // no PIN supplied. On failure an error is shown and the method stops before
                    // the create-PIN card opens.
                    var key2 = await _encryptionKeyService.DecryptMainKey(_encryptedKeyValue2, null, _encryptedCheckValue2);
                    if (key2 == null || key2 == "key-na")
                    {
                        PlatformService.BeginInvokeOnMainThread(() =>
                        {
                            ErrorMessage = string.Format(TextProvider.GetValue("unlock_with_bio_failed"), _bioLoginType);
                        });
                        return;
                    }

                    _encryptionService.SetKey(_encryptionService.GetKey(), key2);
                    // ShowPinCardForRestPin sets _disableEditPinModeForReset, so the save that
                    // follows does not ask for the old PIN.
                    ShowPinCardForRestPin();
                }
                else
                {
                    ShowPinCardForRestPin();
                }
            }

            PlatformService.BeginInvokeOnMainThread(() =>
            {
                OnPropertyChanged("AppBioLockEnabled");
                BioValidateCardVisible = false;
                AppLockCardVisible = false;
            });
        }



        /// <summary>
        /// Applies the requested toggles after PIN verification. The PIN part re-encrypts the first
        /// main key and updates the login type. The biometric part is handed to
        /// RequestBioVerification, so it completes only after a biometric check. For example, with
        /// None stored and both PIN and biometrics requested, pinChange encrypts key 1 with the PIN
        /// and stores Pin; bioChange then asks for ForEnable, which without a settings action
        /// stores Both.
        /// </summary>
        private async Task SaveChangesToLockSettings(string pin)
        {
            bool pinChange = (_appLoginType != DbConstants.LoginTypeNone && !_appPinLockRequestedStatus) || (_appLoginType == DbConstants.LoginTypeNone && _appPinLockRequestedStatus);
            bool bioChange = (_appLoginType == DbConstants.LoginTypeBoth && !_appBioLockRequestedStatus) || (_appLoginType != DbConstants.LoginTypeBoth && _appBioLockRequestedStatus);

            if (pinChange)
            {
                string mainKeyToBeEncrypt1 = _encryptionService.GetKey();
                if (_appPinLockRequestedStatus)
                {

                    // An empty PIN stops here before any key is written. Errors in this method
                    // leave the lock card open.
                    if (string.IsNullOrEmpty(pin))
                    {
                        ErrorMessage = TextProvider.GetValue("pin_not_entered");
                        return;
                    }


                    var base64EncryptedMainkey1WithPin = _encryptionKeyService.EncryptMainKeyRegisterModeOnly(mainKeyToBeEncrypt1, pin);
                    if (string.IsNullOrEmpty(base64EncryptedMainkey1WithPin))
                    {
                        ErrorMessage = TextProvider.GetValue("main_key_encryption_failed") + " (RegModeOnly)";
                        return;
                    }

                    //update app login type
                    await _cacheDataService.SaveKeyValue(DbConstants.DnAppMasterKey1, base64EncryptedMainkey1WithPin).ConfigureAwait(false);
                    _appLoginType = DbConstants.LoginTypePin;
                    await _cacheDataService.SaveKeyValue(DbConstants.DnAppLoginTypeKey, _appLoginType).ConfigureAwait(false);

                    // A backup copy of the first main key, encrypted with the PIN, is written
                    // after the login type.
                    var base64EncryptedMainkey1 = _encryptionKeyService.EncryptBackupKeyWithPIN(mainKeyToBeEncrypt1, pin);
                    await _cacheDataService.SaveKeyValue(DbConstants.DnAppBackupMasterKey1, base64EncryptedMainkey1).ConfigureAwait(false);
                }
                else
                {
                    // To turn the PIN off when no token needs it, SaveChangesOfPinSettings(null)
                    // clears everything PIN-related. Otherwise only the first key is re-encrypted
                    // without a PIN and the login type becomes None, while the second key, the
                    // hash and the check values stay stored.
                    if (!_anyTokenRequiesThePin)
                    {
                        await SaveChangesOfPinSettings(null);
                    }
                    else
                    {
                        var base64EncryptedMainkey1WithPin = _encryptionKeyService.EncryptMainKeyRegisterModeOnly(mainKeyToBeEncrypt1, null);
                        if (string.IsNullOrEmpty(base64EncryptedMainkey1WithPin))
                        {
                            ErrorMessage = TextProvider.GetValue("main_key_encryption_failed") + " (RegModeOnly-2)";
                            return;
                        }

                        //update app login type
                        await _cacheDataService.SaveKeyValue(DbConstants.DnAppMasterKey1, base64EncryptedMainkey1WithPin).ConfigureAwait(false);
                        _appLoginType = DbConstants.LoginTypeNone;
                        await _cacheDataService.SaveKeyValue(DbConstants.DnAppLoginTypeKey, _appLoginType).ConfigureAwait(false);
                        await _cacheDataService.SaveKeyValue(DbConstants.DnAppBackupMasterKey1, null, true).ConfigureAwait(false);
                    }
                }
                // The toggle takes the requested value only after the writes above; each failing
                // step returned earlier, with the toggle still showing the stored state.
                _appPinLockEnabled = _appPinLockRequestedStatus;

                if (PlatformService.AppLockEnabled != _appPinLockEnabled)
                {
                    PlatformService.AppLockEnabled = _appPinLockEnabled;
                }
            }

            if (bioChange)
            {
                if (_appBioLockRequestedStatus)
                {
                    RequestBioVerification(BioVerifyRequest.ForEnable);
                }
                else
                {
                    RequestBioVerification(BioVerifyRequest.ForDisable);
                }
            }
            else
            {
                PlatformService.BeginInvokeOnMainThread(() =>
                {
                    AppLockCardVisible = false;
                });
            }

        }

        /// <summary>
        /// Writes a new PIN or removes the PIN. A null or empty pin clears the hash, the second-key
        /// entries and check value 2, re-encrypts the first key without a PIN, and sets the login
        /// type to None. Otherwise it makes sure a second main key exists, re-encrypts both keys
        /// and their backups with the PIN, regenerates the check values and stores the new hash.
        /// Both paths finish by syncing the app-lock flag and running any settings action step.
        /// </summary>
        private async Task SaveChangesOfPinSettings(string pin)
        {
            ErrorMessage = "";

            // Removing the PIN is refused while a token needs it, before any key is read.
            if (string.IsNullOrEmpty(pin) && _anyTokenRequiesThePin)
            {
                ErrorMessage = TextProvider.GetValue("cannot_disable_pin_while_token_using");
                return;
            }

            string mainKeyToBeEncrypt1 = _encryptionService.GetKey();
            string mainKeyToBeEncrypt2 = _encryptionService.GetKey2();

            // The first main key must already be in memory; without it nothing is written.
            if (string.IsNullOrEmpty(mainKeyToBeEncrypt1))
            {
                ErrorMessage = TextProvider.GetValue("encryption_key_failed");
                return;
            }

            if (string.IsNullOrEmpty(pin))
            {
                //PIN was non existing
                PlatformService.IsPinSetuped = false;

                var base64EncryptedMainkey1WithPin = _encryptionKeyService.EncryptMainKeyRegisterModeOnly(mainKeyToBeEncrypt1, null);
                if (string.IsNullOrEmpty(base64EncryptedMainkey1WithPin))
                {
                    ErrorMessage = TextProvider.GetValue("main_key_encryption_failed") + " (RegModeOnly-3)";
                    return;
                }

                await _cacheDataService.SaveKeyValue(DbConstants.DnAppMasterKey1, base64EncryptedMainkey1WithPin).ConfigureAwait(false);
                await _cacheDataService.SaveKeyValue(DbConstants.DnAppBackupMasterKey1, null, true).ConfigureAwait(false);

                //prepare to disable the PIN
                _hashedPinValue = null;
                await _cacheDataService.SaveKeyValue(DbConstants.DnAppHashedPinKey, null, true).ConfigureAwait(false);
                await _cacheDataService.SaveKeyValue(DbConstants.DnAppMasterKey2, null, true).ConfigureAwait(false);
                await _cacheDataService.SaveKeyValue(DbConstants.DnAppBackupMasterKey2, null, true).ConfigureAwait(false);
                await _cacheDataService.SaveKeyValue(DbConstants.DnAppLoginEncryptCheckKey2, null, true).ConfigureAwait(false);
                _appLoginType = DbConstants.LoginTypeNone;
                await _cacheDataService.SaveKeyValue(DbConstants.DnAppLoginTypeKey, _appLoginType).ConfigureAwait(false);
                _encryptionService.SetKey(mainKeyToBeEncrypt1, null);
            }
            else
            {
                PlatformService.IsPinSetuped = true;

                // If the second key is not in memory and a token needs the PIN, it is recovered
                // from storage with CurrentPin, and an alert stops the save if that fails. With no
                // such token it is replaced by the Base64 of a new GUID's UTF-8 text.
                if (string.IsNullOrEmpty(mainKeyToBeEncrypt2))
                {
                    if (_anyTokenRequiesThePin)
                    {
                        var encryptedKey2 = await _cacheDataService.GetAppMasterKey2();
                        if (string.IsNullOrEmpty(encryptedKey2))
                        {
                            PlatformService.DisplayAlertOnUI("Error", "Something is wrong. Please unlock any token in token home screen which requires a PIN before proceed with PIN change");
                            return;
                        }

                        var decryptedKey2 = await _encryptionKeyService.DecryptMainKey(encryptedKey2, CurrentPin, _encryptedCheckValue2).ConfigureAwait(true);
                        if (decryptedKey2 == null || decryptedKey2 == "key-na")
                        {
                            PlatformService.DisplayAlertOnUI("Error", "Something is wrong. Please unlock any token in token home screen which requires a PIN before proceed with PIN change");
                            return;
                        }
                        mainKeyToBeEncrypt2 = decryptedKey2;
                    }
                    else
                    {
                        //Just set a random key
                        var dataBytes2 = Encoding.UTF8.GetBytes(Guid.NewGuid().ToString());
                        mainKeyToBeEncrypt2 = Convert.ToBase64String(dataBytes2);
                    }
                }

                // Decides how the first key is stored. Normally it is encrypted with the PIN, but
                // during a first setup driven by a settings action (login type None) the key is
                // null and the backup of the first key is written with null.
                string mainKeyEncryptionKey = pin;
                if (_appLoginType == DbConstants.LoginTypeNone)
                {
                    //if this is a fresh login, registration mode only + pin enco in done, once login done the backup key 2 is created
                    if (_settingsAction != null)
                    {
                        mainKeyEncryptionKey = null;
                        await _cacheDataService.SaveKeyValue(DbConstants.DnAppBackupMasterKey1, null, true).ConfigureAwait(false);
                    }
                    else
                    {
                        // For a first PIN outside a settings action, the login type becomes Pin
                        // and the toggle is set directly.
                        _appLoginType = DbConstants.LoginTypePin;
                        _appPinLockEnabled = true;
                        await _cacheDataService.SaveKeyValue(DbConstants.DnAppLoginTypeKey, _appLoginType).ConfigureAwait(false);
                        var base64EncryptedMainkey1 = _encryptionKeyService.EncryptBackupKeyWithPIN(mainKeyToBeEncrypt1, pin);
                        if (string.IsNullOrEmpty(base64EncryptedMainkey1))
                        {
                            ErrorMessage = TextProvider.GetValue("main_key_encryption_failed") + " (BackupPin-1)";
                            return;
                        }
                        await _cacheDataService.SaveKeyValue(DbConstants.DnAppBackupMasterKey1, base64EncryptedMainkey1).ConfigureAwait(false);
                    }
                }
                else
                {
                    var base64EncryptedMainkey1 = _encryptionKeyService.EncryptBackupKeyWithPIN(mainKeyToBeEncrypt1, pin);
                    if (string.IsNullOrEmpty(base64EncryptedMainkey1))
                    {
                        ErrorMessage = TextProvider.GetValue("main_key_encryption_failed") + " (BackupPin-2)";
                        return;
                    }
                    await _cacheDataService.SaveKeyValue(DbConstants.DnAppBackupMasterKey1, base64EncryptedMainkey1).ConfigureAwait(false);
                }

                // The new key pair is set in memory before the encrypted copies are produced and
                // checked.
                _encryptionService.SetKey(mainKeyToBeEncrypt1, mainKeyToBeEncrypt2);
                var base64EncryptedMainkey1WithPin1 = _encryptionKeyService.EncryptMainKeyRegisterModeOnly(mainKeyToBeEncrypt1, mainKeyEncryptionKey);
                var encryptedMainKey2 = _encryptionKeyService.EncryptMainKeyRegisterModeOnly(mainKeyToBeEncrypt2, pin);
                var backupMainKeyEncrypted2 = _encryptionKeyService.EncryptBackupKeyWithPIN(mainKeyToBeEncrypt2, pin);
                // The suffix on the error shows which of the three encryptions came back empty,
                // checked in that order.
                if (string.IsNullOrEmpty(base64EncryptedMainkey1WithPin1) || string.IsNullOrEmpty(encryptedMainKey2) || string.IsNullOrEmpty(backupMainKeyEncrypted2))
                {
                    if (string.IsNullOrEmpty(base64EncryptedMainkey1WithPin1))
                        ErrorMessage = TextProvider.GetValue("main_key_encryption_failed") + " (RegModeOnly-5)";
                    else if (string.IsNullOrEmpty(encryptedMainKey2))
                        ErrorMessage = TextProvider.GetValue("main_key_encryption_failed") + " (RegModeOnly-6)";
                    else
                        ErrorMessage = TextProvider.GetValue("main_key_encryption_failed") + " (BackupPin-3)";
                    return;
                }

                // The same constant is encrypted twice, differing only in the flag, and the
                // results become check values 1 and 2. Check value 2 is what DecryptMainKey
                // receives later.
                _encryptedCheckValue1 = _encryptionService.EncryptString("SAFEIDCLIENT", false);
                _encryptedCheckValue2 = _encryptionService.EncryptString("SAFEIDCLIENT", true);

                await _cacheDataService.SaveKeyValue(DbConstants.DnAppMasterKey1, base64EncryptedMainkey1WithPin1).ConfigureAwait(false);
                await _cacheDataService.SaveKeyValue(DbConstants.DnAppMasterKey2, encryptedMainKey2).ConfigureAwait(false);
                await _cacheDataService.SaveKeyValue(DbConstants.DnAppBackupMasterKey2, backupMainKeyEncrypted2).ConfigureAwait(false);
                await _cacheDataService.SaveKeyValue(DbConstants.DnAppLoginEncryptCheckKey1, _encryptedCheckValue1).ConfigureAwait(false);
                await _cacheDataService.SaveKeyValue(DbConstants.DnAppLoginEncryptCheckKey2, _encryptedCheckValue2).ConfigureAwait(false);

                // The hash is taken from Pin.Value, the validated new entry. The creation date is
                // stored as the date part of local time.
                _hashedPinValue = StringCipher.GetHash(Pin.Value);
                await _cacheDataService.SaveKeyValue(DbConstants.DnAppHashedPinKey, _hashedPinValue).ConfigureAwait(false);
                await _localDatabaseService.AddKeyValuePair("pin_created_date", DateTime.Now.Date.ToString());

                // Saving a PIN clears the expiry flag, so the UpdateUIMode call below does not
                // prompt again. The UI work is posted because earlier awaits may have left the UI
                // thread.
                PlatformService.IsPinExpired = false;
                PlatformService.BeginInvokeOnMainThread(() =>
                {
                    UpdateUIMode();
                    CurrentPin = string.Empty;
                    Pin.Reset();
                    ConfirmPin.Reset();
                    ChangePinCardVisible = false;
                });
            }

            if (PlatformService.AppLockEnabled != _appPinLockEnabled)
            {
                PlatformService.AppLockEnabled = _appPinLockEnabled;
            }

            // With a settings action, the next step is the biometric enable if one is required.
            // Otherwise the policy is stored and the screen closes.
            if (_settingsAction != null)
            {
                if (_settingsAction.BiometricUpdateRequired)
                {
                    RequestBioVerification(BioVerifyRequest.ForEnable);
                }
                else
                {
                    //in this case just update policy
                    await _localDatabaseService.AddKeyValuePair(DbConstants.ActivePolicyKey, JsonConvert.SerializeObject(_settingsAction.Policy)).ConfigureAwait(false);
                    PlatformService.ActivePolicy = _settingsAction.Policy;
                    PlatformService.SetAppInteractionEventAndTimer();
                    PlatformService.BeginInvokeOnMainThread(async () =>
                    {
                        await PlatformService.NavigateFromAsync();
                    });
                }
            }

        }

        /// <summary>
        /// Opens the create-PIN card in reset mode. Setting _disableEditPinModeForReset makes
        /// EditPinMode false, so no current PIN is needed, and the change-or-reset choice is
        /// hidden. The rules are rebuilt before their texts are announced.
        /// </summary>
        private void ShowPinCardForRestPin()
        {
            ErrorMessage = string.Empty;
            CurrentPin = string.Empty;
            _disableEditPinModeForReset = true;
            PinCardTitle = TextProvider.GetValue("createpin_title");
            PinCardButtonText = TextProvider.GetValue("createpin_title");
            Pin.Reset();
            ConfirmPin.Reset();
            CreatePinValidationObject(_settingsAction?.Policy ?? PlatformService.ActivePolicy);
            OnPropertyChanged("PinCardTitle");
            OnPropertyChanged("EditPinMode");
            OnPropertyChanged("PinCardButtonText");
            OnPropertyChanged("PinLengthValidationRule");
            OnPropertyChanged("PinNumbersValidationRule");
            OnPropertyChanged("PinLowerValidationRule");
            OnPropertyChanged("PinUpperValidationRule");
            OnPropertyChanged("PinSpecialValidationRule");
            OnPropertyChanged("PinSeqValidationRule");
            OnPropertyChanged("PinPairsValidationRule");
            ChangeOrResetPINVisible = false;
            ChangePinCardVisible = true;
        }

        /// <summary>
        /// Opens the create-PIN card for a first PIN. With the reset flag cleared, EditPinMode
        /// depends only on whether a hash is stored.
        /// </summary>
        private void ShowPinCardForEnablePin()
        {
            ErrorMessage = string.Empty;
            CurrentPin = string.Empty;
            _disableEditPinModeForReset = false;
            PinCardTitle = TextProvider.GetValue("createpin_title");
            PinCardButtonText = TextProvider.GetValue("createpin_title");
            Pin.Reset();
            ConfirmPin.Reset();
            CreatePinValidationObject(_settingsAction?.Policy ?? PlatformService.ActivePolicy);
            OnPropertyChanged("PinCardTitle");
            OnPropertyChanged("EditPinMode");
            OnPropertyChanged("PinCardButtonText");
            OnPropertyChanged("PinLengthValidationRule");
            OnPropertyChanged("PinNumbersValidationRule");
            OnPropertyChanged("PinLowerValidationRule");
            OnPropertyChanged("PinUpperValidationRule");
            OnPropertyChanged("PinSpecialValidationRule");
            OnPropertyChanged("PinSeqValidationRule");
            OnPropertyChanged("PinPairsValidationRule");
            ChangePinCardVisible = true;
        }

        /// <summary>
        /// Shows the choice between changing and resetting the PIN. CardClicked offers it only when
        /// biometrics are set up or switched on, since a reset goes through a biometric check.
        /// </summary>
        private void ShowUpdateOrResetPin()
        {
            ChangeOrResetPINVisible = true;
        }

        /// <summary>
        /// Opens the change-PIN card. With a stored hash EditPinMode is true, so the current PIN is
        /// required when saving.
        /// </summary>
        private void ShowPinCardForUpdatePin()
        {
            ErrorMessage = string.Empty;
            CurrentPin = string.Empty;
            _disableEditPinModeForReset = false;
            CreatePinValidationObject(_settingsAction?.Policy ?? PlatformService.ActivePolicy);
            PinCardTitle = TextProvider.GetValue("change_pin");
            PinCardButtonText = TextProvider.GetValue("change_pin");
            Pin.Reset();
            ConfirmPin.Reset();
            OnPropertyChanged("PinCardTitle");
            OnPropertyChanged("EditPinMode");
            OnPropertyChanged("PinCardButtonText");
            OnPropertyChanged("PinLengthValidationRule");
            OnPropertyChanged("PinNumbersValidationRule");
            OnPropertyChanged("PinLowerValidationRule");
            OnPropertyChanged("PinUpperValidationRule");
            OnPropertyChanged("PinSpecialValidationRule");
            OnPropertyChanged("PinSeqValidationRule");
            OnPropertyChanged("PinPairsValidationRule");
            ChangePinCardVisible = true;
        }

        /// <summary>
        /// Replaces the PIN rules: a required rule always, then one rule for each policy setting
        /// above zero, each using the same text shown on screen. Texts for unused settings stay
        /// empty. For example, MinNumberOfNumbers 2 and PinLength 6, with all else 0, give the
        /// required, numeric(2) and length(6) rules, and only the numbers and length texts are
        /// filled. It raises no change notifications for the texts.
        /// </summary>
        private void CreatePinValidationObject(Policy policy)
        {
            Pin.Validations.Clear();
            Pin.Validations.Add(new StringNullOrEmptyValidationRule { ValidationMessage = TextProvider.GetValue("new_pin_required") });
            PinLengthValidationRule = string.Empty;
            PinNumbersValidationRule = string.Empty;
            PinLowerValidationRule = string.Empty;
            PinUpperValidationRule = string.Empty;
            PinSpecialValidationRule = string.Empty;
            PinSeqValidationRule = string.Empty;
            PinPairsValidationRule = string.Empty;

            if (policy.MinNumberOfNumbers > 0)
            {
                PinNumbersValidationRule = string.Format(TextProvider.GetValue("must_contain_numbers"), policy.MinNumberOfNumbers);
                Pin.Validations.Add(new NumericRule(policy.MinNumberOfNumbers) { ValidationMessage = PinNumbersValidationRule });
            }

            if (policy.MinNumberOfLowercaseCharacters > 0)
            {
                PinLowerValidationRule = string.Format(TextProvider.GetValue("must_contain_lower"), policy.MinNumberOfLowercaseCharacters);
                Pin.Validations.Add(new LowerCharacterRule(policy.MinNumberOfLowercaseCharacters) { ValidationMessage = PinLowerValidationRule });
            }

            if (policy.MinNumberOfUppercaseCharacters > 0)
            {
                PinUpperValidationRule = string.Format(TextProvider.GetValue("must_contain_upper"), policy.MinNumberOfUppercaseCharacters);
                Pin.Validations.Add(new UpperCharacterRule(policy.MinNumberOfUppercaseCharacters) { ValidationMessage = PinUpperValidationRule });
            }

            if (policy.MinNumberOfSpecialCharacters > 0)
            {
                PinSpecialValidationRule = string.Format(TextProvider.GetValue("must_contain_special"), policy.MinNumberOfSpecialCharacters);
                Pin.Validations.Add(new SpecialCharactorRule(policy.MinNumberOfSpecialCharacters) { ValidationMessage = PinSpecialValidationRule });
            }

            if (policy.MaxSequentialLength > 0)
            {
                // The sequence and pair limits are shown as a label and a number rather than as a
                // formatted sentence.
                PinSeqValidationRule = $"{TextProvider.GetValue("max_seq_length")}: {policy.MaxSequentialLength}";
                Pin.Validations.Add(new SequenceCharactersRule(policy.MaxSequentialLength) { ValidationMessage = PinSeqValidationRule });
            }

            if (policy.MaxSimilarPairs > 0)
            {
                PinPairsValidationRule = $"{TextProvider.GetValue("max_similar_adj_length")}: {policy.MaxSimilarPairs}";
                Pin.Validations.Add(new RepeatingCharactersRule(policy.MaxSimilarPairs) { ValidationMessage = PinPairsValidationRule });
            }

            if (policy.PinLength > 0)
            {
                PinLengthValidationRule = string.Format(TextProvider.GetValue("valid_length_error"), policy.PinLength);
                Pin.Validations.Add(new PinValidationRule(policy.PinLength) { ValidationMessage = PinLengthValidationRule });
            }
        }

        /// <summary>
        /// Applies one of four style keys to the shared settings. An unknown or non-string
        /// parameter changes nothing, but the selector is still hidden and the settings are still
        /// saved.
        /// </summary>
        private void UpdateUIStyleChange(object param)
        {
            var info = param as string;
            if (info != null)
                switch (info)
                {
                    case "hero":
                        _appUiSettings.TokenUIStyle = TokensUIMode.Hero;
                        break;
                    case "list":
                        _appUiSettings.TokenUIStyle = TokensUIMode.List;
                        break;
                    case "darkmode":
                        _appUiSettings.DarkModeEnabled = true;
                        break;
                    case "lightmode":
                        _appUiSettings.DarkModeEnabled = false;
                        break;
                }
            ThemeSelectVisible = false;
            OnPropertyChanged("ThemeSelectVisible");
            SaveUIStyle();
        }

        /// <summary>
        /// The settings are applied to the platform before the save, so the change takes effect
        /// even when it is not stored. An exception is logged and reported in the same way as a
        /// false result.
        /// </summary>
        private async void SaveUIStyle()
        {
            PlatformService.AppUiSettings = _appUiSettings;
            bool saved = false;
            try
            {
                saved = await _localDatabaseService.AddKeyValuePair(DbConstants.UIStyleKey, JsonConvert.SerializeObject(_appUiSettings)).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                LoggerService.Error(Tag, ex);
            }

            if (!saved)
            {
                PlatformService.ShowInformationMessage(TextProvider.GetValue("action_failed"), TextProvider.GetValue("error_occured_when_saving_data"));
                return;
            }

            PlatformService.ShowInformationMessage(TextProvider.GetValue("theme_saved"), TextProvider.GetValue("them_saved_msg"));
        }

        /// <summary>
        /// Closes the PIN, verify, biometric and change-or-reset cards; the lock card has its own
        /// hide command. Pending request values are left as they were.
        /// </summary>
        private void HidePopup()
        {
            ChangePinCardVisible = false;
            PinVerifyCardVisible = false;
            BioValidateCardVisible = false;
            ChangeOrResetPINVisible = false;
        }

        /// <summary>
        /// Dispatches a card key. Most keys navigate to another page, while theme_mode, pin_card
        /// and lock_card open overlays on this screen. Unknown or non-string keys do nothing.
        /// </summary>
        private async void CardClicked(object param)
        {
            var info = param as string;
            if (info != null)
                switch (info)
                {
                    //side menu commands.
                    case "add_new":
                        await PlatformService.NavigateToAsync(typeof(AddTokenViewModel));
                        return;
                    case "theme_mode":
                        ThemeSelectVisible = true;
                        OnPropertyChanged("ThemeSelectVisible");
                        break;
                    case "pin_card":
                        // With a stored PIN, the change-or-reset choice is offered only when
                        // biometrics are set up or switched on; without a PIN the create card
                        // opens. For example, with a hash stored, AppBiometicEnabled false and the
                        // bio toggle off, the change card opens directly.
                        if (EditPinMode)
                        {
                            if (AppBiometicEnabled || _appBioLockEnabled)
                            {
                                ShowUpdateOrResetPin();
                            }
                            else
                            {
                                ShowPinCardForUpdatePin();
                            }
                        }
                        else
                        {
                            ShowPinCardForEnablePin();
                        }
                        AppLockCardVisible = false;
                        break;
                    case "lock_card":
                        // Reloads the toggles from the stored login type before the card is shown.
                        // This also reruns the expired-PIN prompt and the settings action steps in
                        // UpdateUIMode.
                        UpdateUIMode();
                        AppLockCardVisible = true;
                        break;
                    case "app_policy":
                        await PlatformService.NavigateToAsync(typeof(AppPolicyViewModel));
                        break;
                    case "sys_time":
                        await PlatformService.NavigateToAsync(typeof(ClockSettingsViewModel));
                        break;
                    case "about":
                        await PlatformService.NavigateToAsync(typeof(AboutSafeIdViewModel));
                        break;
                    case "help":
                        await PlatformService.NavigateToAsync(typeof(HelpSafeIdViewModel));
                        break;
                    case "user_devices":
                        await PlatformService.NavigateToAsync(typeof(UserDevicesListViewModel));
                        break;
                    case "my_account":
                        await PlatformService.NavigateToAsync(typeof(MyAccountViewModel));
                        break;
                    case "user_identities":
                        await PlatformService.NavigateToAsync(typeof(UserIdentitiesViewModel));
                        break;
                    case "my_tokens":
                        await PlatformService.NavigateToAsync(typeof(TokenUploadListViewModel));
                        break;
                }
        }

        #endregion All the logic of the settings
    }
}
