/*
 * Drives a popup that unlocks a token before use, either with a PIN or with biometrics, and can
 * also check a one-time code from the server against the token's host secret. Setup loads the
 * hashed PIN and the encrypted master-key material from the cache. DisplayAndVerifyPin stores the
 * token and callback and shows the popup. Verify or BiometricUnlock then recovers the master key,
 * installs it in the encryption service and decrypts the token's secrets.
 * ContinueWithDecryptedToken checks the server code and hands the token to the callback; with no
 * token, a correct PIN just closes the popup and reports null.
 */
using Ralmefen.SafeId.Base.Database;
using Ralmefen.SafeId.Base.Models;
using System;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Helpers;
using Ralmefen.SafeId.Base.Utils;
using System.Windows.Input;
using Ralmefen.SafeId.Base.Services;
using System.Threading.Tasks;

namespace Ralmefen.SafeId.Base.ViewModels
{
    public class PinVerifyViewModel : BaseViewModel
    {
        #region Private members

        private readonly IEncryptionService _encryptionService;
        private readonly IEncryptionKeyService _encryptionKeyService;
        private readonly ILocalDatabaseService _localDatabaseService;
        private readonly ILocalAuthenticateService _localAuthenticateService;
        private readonly ICacheDataService _cacheDataService;

        /// <summary>
        /// Receives the outcome: CancelCommand passes (null, true), while a finished check passes
        /// the token, or null when there was none, with false.
        /// </summary>
        private Action<TokenModel, bool> _callback;
        /// <summary>
        /// The token being unlocked; null means the PIN is only being checked against the master
        /// key.
        /// </summary>
        private TokenModel _currentTokenModel;
        private string _bioLoginType;
        /// <summary>
        /// Filled by Setup from the cache; Verify runs Setup again when _encryptedKeyValue2 is
        /// still empty.
        /// </summary>
        private string _hashedPinValue;
        private string _encryptedKeyValue2;
        private string _backupEncryptedKeyValue2;
        private string _encryptedCheckValue2;

        /// <summary>
        /// Whether biometric unlock is set up; it is read in Setup and in DisplayAndVerifyPin and
        /// cleared when a biometric key decryption fails.
        /// </summary>
        private bool _bothUnlockAvailable;
        private bool _tokenSupportsBio;
        private string _bioUnlockMessage;
        #endregion

        #region Constructors

        public PinVerifyViewModel(ILoggerService loggerService, IEncryptionService encryptionService,
            IEncryptionKeyService encryptionKeyService, ILocalDatabaseService localDatabaseService,
            ILocalAuthenticateService localAuthenticateService, ICacheDataService cacheDataService,
            IPlatformService platformService)
            : base(loggerService, platformService, "PinVerifyVM")
        {
            _encryptionService = encryptionService;
            _encryptionKeyService = encryptionKeyService;
            _localDatabaseService = localDatabaseService;
            _localAuthenticateService = localAuthenticateService;
            _cacheDataService = cacheDataService;

            VerifyCommand = new ActionCommand(Verify);
            // Cancel clears the platform's pending token, hides the popup and reports (null,
            // true), so the caller can tell that the user backed out.
            CancelCommand = new ActionCommand(() =>
            {
                PlatformService.TokenWaitingForPinUpdate = null;
                VisiblePopup = false;
                _callback?.Invoke(null, true);
                OnPropertyChanged("VisiblePopup");
            });

            BiometricUnlockCommand = new ActionCommand(BiometricUnlock);
        }

        public bool BothUnlockAvailable
        {
            // The biometric option shows only when biometrics are set up, the model is not busy
            // and the current token supports them; UpdateBusyStatus raises this property because
            // IsBusy feeds into it.
            get => _bothUnlockAvailable && !IsBusy && _tokenSupportsBio;
            set => _bothUnlockAvailable = value;
        }

        public string BioUnlockMessage
        {
            get => _bioUnlockMessage;
            set
            {
                _bioUnlockMessage = value;
                OnPropertyChanged("BioUnlockMessage");
            }
        }

        public string BioLoginType => _bioLoginType;
        #endregion
        #region Properties

        public bool VisiblePopup { get; set; }
        public string Pin { get; set; }
        public string ServerOtp { get; set; }
        public bool DisplayPin { get; private set; }
        public bool DisplayServerOtp { get; private set; }

        public ICommand VerifyCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        public ICommand BiometricUnlockCommand { get; private set; }
        #endregion

        #region Methods

        public async Task Setup()
        {
            // Lockout rules come from the active policy, as the maximum number of PIN retries and
            // the lockout time in seconds, and are passed to the key service before any lock check
            // runs.
            _encryptionKeyService.Setup(PlatformService.ActivePolicy.MaxPinRetries, PlatformService.ActivePolicy.PinLockoutTimeSeconds);
            _hashedPinValue = await _cacheDataService.GetAppHashedPin();
            _encryptedKeyValue2 = await _cacheDataService.GetAppMasterKey2();
            _encryptedCheckValue2 = await _cacheDataService.GetAppLoginEncryptCheckKey2();
            _backupEncryptedKeyValue2 = await _cacheDataService.GetAppBackupMasterKey2();

            _bothUnlockAvailable = await _cacheDataService.GetBiometricAuthSetup();
            if(_bothUnlockAvailable)
            {
                _bioLoginType = _cacheDataService.GetBioLoginType();
                _bioUnlockMessage = TextProvider.GetValue("verify_with") + " " + _bioLoginType;
            }
        }

        /// <summary>
        /// Dropping the token makes the next Verify a pure master-key check that ends by reporting
        /// null.
        /// </summary>
        public void Clear()
        {
            _currentTokenModel = null;
        }


        /// <summary>
        /// Called when an entry field is filled. Completing the server code always verifies, while
        /// completing the PIN verifies only when no server code field is shown, so that both fields
        /// are filled first.
        /// </summary>
        public void EntryCompleted(bool isServerOtp)
        {
            if (isServerOtp)
            {
                Verify();
            }
            else if (!DisplayServerOtp)
            {
                Verify();
            }
        }

        /// <summary>
        /// This is async void, so callers cannot await it. The biometric setup flag is read again
        /// here because it can change after Setup, for example when a biometric decrypt fails.
        /// </summary>
        public async void DisplayAndVerifyPin(bool pinRequired, bool serverOtpRequired, TokenModel token, Action<TokenModel, bool> callback)
        {
            _currentTokenModel = token;

            _tokenSupportsBio = token?.IsBioAuthSupported ?? false;
            _bothUnlockAvailable = await _cacheDataService.GetBiometricAuthSetup().ConfigureAwait(true);

            DisplayPin = pinRequired;
            DisplayServerOtp = serverOtpRequired;

            Pin = string.Empty;
            ServerOtp = string.Empty;
            ErrorMessage = string.Empty;
            _callback = callback;
            VisiblePopup = true;

            OnPropertyChanged("Pin");
            OnPropertyChanged("ServerOtp");
            OnPropertyChanged("DisplayPin");
            OnPropertyChanged("DisplayServerOtp");
            OnPropertyChanged("VisiblePopup");

            OnPropertyChanged("BioUnlockMessage");
            OnPropertyChanged("BothUnlockAvailable");

            // Biometrics start at once when available, leaving the PIN as the fallback.
            if (BothUnlockAvailable)
            {
                BiometricUnlock();
            }
        }

        private async void Verify()
        {
            // Setup has not run, or gave an empty key, so the key material is loaded before
            // checking.
            if (string.IsNullOrEmpty(_encryptedKeyValue2))
            {
                await Setup().ConfigureAwait(true);
            }

            // Key work runs for a pure PIN check, or when a PIN is shown and the token is still
            // encrypted. An already decrypted token goes straight on. An encrypted token with no
            // PIN shown then fails in ContinueWithDecryptedToken.
            if (_currentTokenModel == null || (DisplayPin && !_currentTokenModel.Decrypted))
            {
                // A lockout from earlier wrong PINs stops here; the callback shows the service's
                // message and clears busy.
                var isLocked = await _encryptionKeyService.CheckIsLockedForLogin((message) =>
                {
                    ErrorMessage = message;
                    UpdateBusyStatus(false);
                });

                if (isLocked)
                {
                    return;
                }

                if (DisplayPin && string.IsNullOrEmpty(Pin))
                {
                    ErrorMessage = TextProvider.GetValue("invalid_pin");
                    return;
                }

                // The entered PIN is hashed and compared with the stored hash; a mismatch is
                // reported to InvalidLoginPin, whose message comes back through the callback.
                var hashedPin = StringCipher.GetHash(Pin);
                if (hashedPin != _hashedPinValue)
                {
                    await _encryptionKeyService.InvalidLoginPin((message) =>
                    {
                        ErrorMessage = message;
                        UpdateBusyStatus(false);
                    });

                    return;
                }
                //correct pin
                var masterKey = await _encryptionKeyService.DecryptMainKey(_encryptedKeyValue2, Pin, _encryptedCheckValue2).ConfigureAwait(true);
                // A null or "key-na" result means the PIN could not open the master key, so the
                // backup copy of the key encrypted with the PIN is tried instead.
                if (masterKey == null || masterKey == "key-na")
                {
                    //try unlock with cloud backup key.
                    masterKey = _encryptionKeyService.DecryptBackupKeyWithPIN(_backupEncryptedKeyValue2, Pin);
                    if (string.IsNullOrEmpty(masterKey))
                    {
                        ErrorMessage = TextProvider.GetValue("cant_decrypt_token_data_backup_failed_too");
                        return;
                    }
                    //validate recheck entrypyed text.
                    var decryptedCheckValue = StringCipher.Decrypt(_encryptedCheckValue2, masterKey, PlatformService.EncryptionKeySize, PlatformService.EncryptionByteLength);
                    // The recovered key is accepted only if it decrypts the stored check value to
                    // the fixed marker, which shows it is the same master key.
                    if (decryptedCheckValue != "SAFEIDCLIENT")
                    {
                        ErrorMessage = TextProvider.GetValue("cant_decrypt_token_data_backup_failed_too");
                        return;
                    }

                    //re-encrypt  the main key with pin
                    var encryptedMasterKey = _encryptionKeyService.EncryptMainKeyRegisterModeOnly(masterKey, Pin, true);
                    // The recovered key becomes the active key, and its new PIN encryption
                    // replaces the stored DnAppMasterKey2 entry.
                    _encryptionService.SetKey(_encryptionService.GetKey(), masterKey);
                    await _cacheDataService.SaveKeyValue(DbConstants.DnAppMasterKey2, encryptedMasterKey).ConfigureAwait(true);
                }
                else
                {
                    _encryptionService.SetKey(_encryptionService.GetKey(), masterKey);
                    // Only this direct path restarts the platform's interaction event and timer.
                    PlatformService.SetAppInteractionEventAndTimer();
                }

                if (_currentTokenModel != null)
                {
                    // Secrets are decrypted in place with the new key. The host secret is
                    // decrypted only when present, and SetDecryptedData then records the decrypted
                    // token in the cache.
                    _currentTokenModel.Secret = _encryptionService.DecryptString(_currentTokenModel.Secret, true);

                    if (!string.IsNullOrEmpty(_currentTokenModel.Hostsecret))
                    {
                        _currentTokenModel.Hostsecret = _encryptionService.DecryptString(_currentTokenModel.Hostsecret, true);
                    }

                    _currentTokenModel.Decrypted = true;

                    _cacheDataService.SetDecryptedData(_currentTokenModel, true);
                }

            }

            // Every path that did not return early ends here, including a token that was already
            // decrypted.
            ContinueWithDecryptedToken();
        }

        private void ContinueWithDecryptedToken()
        {
            // With no token, a correct PIN is all that was needed: the popup closes and null is
            // reported with false.
            if (_currentTokenModel == null)
            {
                //just checking if master key correct to change the key
                VisiblePopup = false;
                OnPropertyChanged("VisiblePopup");
                UpdateBusyStatus(false);
                _callback?.Invoke(null, false);

                return;
            }
            // A token that is still encrypted here, for example because no PIN field was shown,
            // cannot be checked or returned.
            if (!_currentTokenModel.Decrypted)
            {
                ErrorMessage = TextProvider.GetValue("token_decryption_failed");
                return;
            }

            if (DisplayServerOtp)
            {
                if (string.IsNullOrEmpty(ServerOtp))
                {
                    ErrorMessage = TextProvider.GetValue("host_otp_required");
                    return;
                }

                // Spaces are removed, so a code typed as "123 456" matches "123456".
                var serverProvidedOtp = ServerOtp.Replace(" ", string.Empty);
                if (_currentTokenModel.Type == OtpType.Totp)
                {
                    try
                    {
                        // The host secret is Base32, upper-cased before decoding, and the code
                        // uses the token's period, digits and hash algorithm.
                        var totp = new OtpNet.Totp(OtpNet.Base32Encoding.ToBytes(_currentTokenModel.Hostsecret.ToUpper()),
                           _currentTokenModel.Period,
                           GetOtpHashMode(_currentTokenModel.Algorithm), _currentTokenModel.Digits);
                        var computedCode = totp.ComputeTotp(DateTime.UtcNow);
                        // A code from the previous period is also accepted: with a 30-second
                        // period, the code for now minus 30 seconds is tried next, which allows
                        // for entry delay or clock drift.
                        if (computedCode != serverProvidedOtp)
                        {
                            //check the previous token
                            var computedPrevCode = totp.ComputeTotp(DateTime.UtcNow.AddSeconds(-_currentTokenModel.Period));
                            if (computedPrevCode != serverProvidedOtp)
                            {
                                ErrorMessage = TextProvider.GetValue("server_otp_not_match");
                                return;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Any decoding or computing error, such as an invalid Base32 secret, is
                        // shown as a general verification failure.
                        ErrorMessage = TextProvider.GetValue("server_otp_verification_failed");
                        return;
                    }
                }
                else
                {
                    try
                    {
                        var hotp = new OtpNet.Hotp(OtpNet.Base32Encoding.ToBytes(_currentTokenModel.Hostsecret.ToUpper()), GetOtpHashMode(_currentTokenModel.Algorithm),
                            _currentTokenModel.Digits);
                        // The code is first computed at the stored host counter.
                        var computedCode = hotp.ComputeHOTP(_currentTokenModel.HostCounter);
                        var matched = false;
                        //computed value with the accepted limit if missmatched with the upgraded counter value.
                        if (computedCode != serverProvidedOtp)
                        {
                            // On a mismatch, counters from HostCounter-10 to HostCounter+9 are
                            // tried in order, skipping negatives. With HostCounter 3, for
                            // instance, counters 0 to 12 are tried, and the lowest matching
                            // counter wins.
                            for (var i = 0; i < 20; i++)
                            {
                                var adjustedCounter = _currentTokenModel.HostCounter + i - 10;
                                if (adjustedCounter >= 0 && hotp.ComputeHOTP(adjustedCounter) == serverProvidedOtp)
                                {
                                    matched = true;
                                    // On a match, the counter is resynced to the matched value and
                                    // saved with a new runtime update time.
                                    _currentTokenModel.HostCounter = adjustedCounter;
                                    //update
                                    _currentTokenModel.LastRuntimeDataUpdatedTime = DateTimeOffset.UtcNow.Ticks;
                                    _cacheDataService.EditTokenRuntimeDataHostCounter(_currentTokenModel);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            matched = true;
                        }

                        if (!matched)
                        {
                            ErrorMessage = TextProvider.GetValue("server_otp_not_match");
                            return;
                        }
                    }
                    catch (Exception)
                    {
                        ErrorMessage = TextProvider.GetValue("server_otp_verification_failed");
                        return;
                    }
                }
            }

            // On success the token goes to the callback with false before the popup closes.
            _callback.Invoke(_currentTokenModel, false);
            VisiblePopup = false;
            OnPropertyChanged("VisiblePopup");
            UpdateBusyStatus(false);
        }


        /// <summary>
        /// Unlocks with the platform's biometric prompt instead of a PIN, under the same lockout
        /// check. It auto-starts from DisplayAndVerifyPin only when BothUnlockAvailable, which
        /// requires a current token that supports biometrics.
        /// </summary>
        private async void BiometricUnlock()
        {
            var isLocked = await _encryptionKeyService.CheckIsLockedForLogin((message) =>
            {
                ErrorMessage = message;
                UpdateBusyStatus(false);
            });
            if (isLocked)
            {
                return;
            }

            // AuthenticateLocally returns false when it cannot start the prompt, and busy is then
            // cleared. Its result callback updates the UI only through BeginInvokeOnMainThread.
            if (!_localAuthenticateService.AuthenticateLocally(async (result) =>
            {
                PlatformService.BeginInvokeOnMainThread(() =>
                {
                    ErrorMessage = string.Empty;
                    UpdateBusyStatus(true);
                });
                if (!result)
                {
                    PlatformService.BeginInvokeOnMainThread(() =>
                    {
                        UpdateBusyStatus(false);
                    });
                    return;
                }

                // A null PIN asks the key service for the master key without a PIN. On failure,
                // the biometric option is turned off for this popup and the message is formatted
                // with the biometric type.
                var masterKey = await _encryptionKeyService.DecryptMainKey(_encryptedKeyValue2, null, _encryptedCheckValue2);
                if (masterKey == null || masterKey == "key-na")
                {
                    _bothUnlockAvailable = false;
                    PlatformService.BeginInvokeOnMainThread(() =>
                    {
                        OnPropertyChanged("BothUnlockAvailable");
                        ErrorMessage = string.Format(TextProvider.GetValue("unlock_with_bio_failed"), _bioLoginType);
                    });
                    return;
                }

                _encryptionService.SetKey(_encryptionService.GetKey(), masterKey);
                // Secrets are decrypted only when the token is not yet decrypted, so a token that
                // is already decrypted is not decrypted a second time.
                if (!_currentTokenModel.Decrypted)
                {
                    _currentTokenModel.Secret = _encryptionService.DecryptString(_currentTokenModel.Secret, true);

                    if (!string.IsNullOrEmpty(_currentTokenModel.Hostsecret))
                    {
                        _currentTokenModel.Hostsecret = _encryptionService.DecryptString(_currentTokenModel.Hostsecret, true);
                    }
                }

                _currentTokenModel.Decrypted = true;

                _cacheDataService.SetDecryptedData(_currentTokenModel, true);

                PlatformService.BeginInvokeOnMainThread(() =>
                {
                    // The server code check and the callback run on the main thread, as in the PIN
                    // path.
                    ContinueWithDecryptedToken();
                });
            }))
            {
                PlatformService.BeginInvokeOnMainThread(() =>
                {
                    UpdateBusyStatus(false);
                });
            }
        }

        /// <summary>
        /// Besides setting IsBusy, this raises BothUnlockAvailable, whose getter depends on IsBusy.
        /// </summary>
        private void UpdateBusyStatus(bool status)
        {
            IsBusy = status;
            OnPropertyChanged("BothUnlockAvailable");
        }

        /// <summary>
        /// Sha1 and Sha256 map directly; every other value becomes Sha512.
        /// </summary>
        private OtpNet.OtpHashMode GetOtpHashMode(OtpHash otpHash)
        {
            switch (otpHash)
            {
                case OtpHash.Sha1:
                    return OtpNet.OtpHashMode.Sha1;
                case OtpHash.Sha256:
                    return OtpNet.OtpHashMode.Sha256;
                default:
                    return OtpNet.OtpHashMode.Sha512;
            }
        }
        #endregion
    }
}
