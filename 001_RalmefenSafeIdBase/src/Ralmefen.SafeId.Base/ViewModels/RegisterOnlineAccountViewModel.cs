/*
 * Runs a multi-step email account flow with a welcome screen, sign-up and sign-in forms, and a
 * verification-code screen, driven by string commands from the view. PerformAction sends each
 * command either to DisplayView, which clears the error and shows one of four panels, or to an
 * async handler. SignIn and SignUp check the email, get a per-device id from GetDeviceId, post to
 * the server and on success switch to the Verify panel. SubmitCode then posts the entered code
 * with a hash of a locally stored device logon code and any saved push data, hands the returned
 * tokens to the rest service, caches the account and navigates on. The device id and logon code
 * are kept in fields after the first lookup, and SignIn and SignUp return early while IsBusy is
 * set.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Ralmefen.SafeID.Common.Models;
using Ralmefen.SafeId.Base.Database;
using Ralmefen.SafeId.Base.Helpers;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Models;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.Utils;
using Newtonsoft.Json;

namespace Ralmefen.SafeId.Base.ViewModels
{
    public class RegisterOnlineAccountViewModel : BaseViewModel
    {
        private readonly ILocalDatabaseService _localDatabaseService;
        private readonly IRestService _restService;
        private readonly IEncryptionService _encryptionService;
        private readonly IDeviceService _deviceService;
        private readonly ICacheDataService _cacheDataService;

        /// <summary>
        /// Shared by the sign-up and sign-in forms; SubmitCode and ResendVerificationCode later
        /// read the value left here, because switching to Verify does not clear it.
        /// </summary>
        private string _identity;
        private string _confirmIdentity;
        private bool _cloudWelcomeVisible;
        private bool _signUpVisible;
        private bool _signInVisible;
        private bool _verifyVisible;
        /// <summary>
        /// Target of the "back" command. SignIn and SignUp set it. Until then it holds the enum
        /// default, Welcome.
        /// </summary>
        private ViewMode _lastView;
        private string _loginCode;
        /// <summary>
        /// Device id cached by GetDeviceId after its first successful lookup or save; reset to null
        /// when saving a new one fails.
        /// </summary>
        private string _deviceIdentity;
        /// <summary>
        /// Plain device logon code held in memory; the database stores only its encrypted form
        /// under DeviceLoginCodeKey.
        /// </summary>
        private string _deviceLogonCode;
        private string _infoMessage;

        /// <summary>
        /// Builds the single command the view binds to and starts on the Welcome panel, which also
        /// clears ErrorMessage.
        /// </summary>
        public RegisterOnlineAccountViewModel(ILoggerService loggerService,
            ILocalDatabaseService localDatabaseService,
            IRestService restService,
            IDeviceService deviceService,
            IEncryptionService encryptionService,
            ICacheDataService cacheDataService, IPlatformService platformService) : base(loggerService, platformService, "AddTokenVM")
        {
            _localDatabaseService = localDatabaseService;
            _restService = restService;
            _encryptionService = encryptionService;
            _deviceService = deviceService;
            _cacheDataService = cacheDataService;
            PerformActionCommand = new ActionParamCommand(PerformAction);
            DisplayView(ViewMode.Welcome);
        }

        /// <summary>
        /// These four flags are read-only; DisplayView writes the backing fields and raises the
        /// change notifications itself.
        /// </summary>
        public bool CloudWelcomeVisible => _cloudWelcomeVisible;

        public bool SignUpVisible => _signUpVisible;

        public bool SignInVisible => _signInVisible;

        public bool VerifyVisible => _verifyVisible;

        public string InfoMessage
        {
            get => _infoMessage;
            set
            {
                _infoMessage = value;
                OnPropertyChanged(nameof(InfoMessage));
            }
        }

        public string Identity
        {
            get => _identity;
            set
            {
                _identity = value;
                OnPropertyChanged(nameof(Identity));
            }
        }

        public string ConfirmIdentity
        {
            get => _confirmIdentity;
            set
            {
                _confirmIdentity = value;
                OnPropertyChanged(nameof(ConfirmIdentity));
            }
        }

        public string LoginCode
        {
            get => _loginCode;
            set
            {
                _loginCode = value;
                OnPropertyChanged(nameof(LoginCode));
            }
        }

        public ICommand PerformActionCommand { get; private set; }

        /// <summary>
        /// Hides all four panels, then shows the one asked for. A value outside the enum leaves
        /// every panel hidden. SignUp clears both email fields, SignIn clears only Identity, and
        /// Verify clears only LoginCode, so the email typed on the form survives into the verify
        /// step.
        /// </summary>
        private void DisplayView(ViewMode view)
        {
            ErrorMessage = string.Empty;
            _cloudWelcomeVisible = false;
            _signUpVisible = false;
            _signInVisible = false;
            _verifyVisible = false;
            switch (view)
            {
                case ViewMode.Welcome:
                    _cloudWelcomeVisible = true;
                    break;

                case ViewMode.SignUp:
                    Identity = string.Empty;
                    ConfirmIdentity = string.Empty;
                    _signUpVisible = true;
                    break;

                case ViewMode.SignIn:
                    Identity = string.Empty;
                    _signInVisible = true;
                    break;

                case ViewMode.Verify:
                    LoginCode = string.Empty;
                    _verifyVisible = true;
                    break;
            }
            // All four notifications are raised, not just the new one, so the view also hides the
            // panel that was visible before.
            OnPropertyChanged(nameof(CloudWelcomeVisible));
            OnPropertyChanged(nameof(SignUpVisible));
            OnPropertyChanged(nameof(SignInVisible));
            OnPropertyChanged(nameof(VerifyVisible));
        }

        /// <summary>
        /// Maps a command string to an action. A non-string parameter or an unknown string is
        /// ignored.
        /// </summary>
        private void PerformAction(object param)
        {
            if (param is string action)
            {
                switch (action)
                {
                    case "show_signup":
                        DisplayView(ViewMode.SignUp);
                        break;

                    case "show_signin":
                        DisplayView(ViewMode.SignIn);
                        break;

                    case "show_welcome":
                        DisplayView(ViewMode.Welcome);
                        break;

                    case "signup":
                        SignUp();
                        break;

                    case "signin":
                        SignIn();
                        break;

                    case "verify":
                        SubmitCode();
                        break;

                    case "send_verification_again":
                        ResendVerificationCode();
                        break;

                    case "skip_registration":
                        SkipRegistration();
                        break;

                    // Returns to the form last submitted. Verify has no other way back to that
                    // form, so its email must be typed again, since DisplayView clears Identity
                    // there.
                    case "back":
                        DisplayView(_lastView);
                        break;
                }
            }
        }

        /// <summary>
        /// Asks the server to send a verification code for an existing account; async void, so
        /// exceptions are handled inside and reported through ErrorMessage.
        /// </summary>
        private async void SignIn()
        {
            InfoMessage = string.Empty;
            ErrorMessage = string.Empty;
            // Set before the busy check, so even a click rejected as busy still updates the back
            // target.
            _lastView = ViewMode.SignIn;
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                ErrorMessage = string.Empty;

                // The only format check is the presence of '@'; for example "a@" passes and
                // "user.example.com" fails.
                if (string.IsNullOrEmpty(Identity))
                {
                    ErrorMessage = TextProvider.GetValue("enter_valid_identity");
                    return;
                }
                if (!Identity.Contains("@"))
                {
                    ErrorMessage = TextProvider.GetValue("enter_valid_identity");
                    return;
                }

                // Unlike SignUp, the identity is sent here without lowercasing.
                var loginRequest = new AccountCreateRequest { ContactType = ContactType.Email, Identity = Identity };

                // ConfigureAwait(true) resumes on the captured context, so the property setters
                // that raise change notifications after the await run there.
                var deviceId = await GetDeviceId().ConfigureAwait(true);
                if (string.IsNullOrEmpty(deviceId))
                {
                    ErrorMessage = string.Format(TextProvider.GetValue("sign_in_failed"), "Get device id failed");
                    return;
                }

                loginRequest.DeviceUUID = deviceId;
                loginRequest.DeviceName = _deviceService.GetDeviceDescription();

                var cancellationTokenSource = new System.Threading.CancellationTokenSource();
                var registrationResponse = await _restService.Post<Response<int>>(SettingsProvider.SafeIdApi, loginRequest, "Accounts/Signin", cancellationTokenSource.Token).ConfigureAwait(true);

                // Null Data means no usable response body; the response's Code is put into the
                // failure message instead.
                if (registrationResponse.Data == null)
                {
                    ErrorMessage = string.Format(TextProvider.GetValue("sign_in_failed"), registrationResponse.Code);
                    return;
                }

                if (registrationResponse.Data.ErrorCode != 0)
                {
                    // NotFound gets its own message telling the user the email has no account;
                    // other codes go through ErrorCodeHelper.
                    if (registrationResponse.Data.ErrorCode == ErrorCodes.NotFound)
                    {
                        ErrorMessage = TextProvider.GetValue("identity_not_found_for_signin");
                        return;
                    }
                    ErrorMessage = string.Format(TextProvider.GetValue("sign_in_failed"), ErrorCodeHelper.GetErrorMessage(registrationResponse.Data.ErrorCode));
                    return;
                }

                // Only a zero ErrorCode reaches this point. The code sent by the server is entered
                // on the Verify panel.
                DisplayView(ViewMode.Verify);
                InfoMessage = TextProvider.GetValue("verification_code_sent");
                return;
            }
            catch (Exception ex)
            {
                LoggerService.Error("SubmitIdentityReg", ex);
                ErrorMessage = string.Format(TextProvider.GetValue("sign_in_failed"), "EXCEPTION");
                return;
            }
            finally
            {
                // Runs on every exit, including the early validation returns inside the try, so
                // IsBusy never stays set.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Creates a new account for the entered email, then moves to the same Verify step as
        /// SignIn.
        /// </summary>
        private async void SignUp()
        {
            InfoMessage = string.Empty;
            ErrorMessage = string.Empty;
            _lastView = ViewMode.SignUp;
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                if (string.IsNullOrEmpty(Identity))
                {
                    ErrorMessage = TextProvider.GetValue("enter_valid_identity");
                    return;
                }
                if (!Identity.Contains("@"))
                {
                    ErrorMessage = TextProvider.GetValue("enter_valid_identity");
                    return;
                }
                Identity = Identity.ToLower();
                ConfirmIdentity = ConfirmIdentity?.ToLower();

                if (ConfirmIdentity != Identity)
                {
                    ErrorMessage = TextProvider.GetValue("identity_conf_id_doesnt_match");
                    return;
                }

                var loginRequest = new AccountCreateRequest { ContactType = ContactType.Email, Identity = Identity };
                loginRequest.DeviceName = _deviceService.GetDeviceDescription();

                var deviceId = await GetDeviceId().ConfigureAwait(true);
                if (string.IsNullOrEmpty(deviceId))
                {
                    ErrorMessage = string.Format(TextProvider.GetValue("sign_up_failed"), "Get device id failed");
                    return;
                }
                loginRequest.DeviceUUID = deviceId;

                var cancellationTokenSource = new System.Threading.CancellationTokenSource();
                var registrationResponse = await _restService.Post<Response<int>>(SettingsProvider.SafeIdApi, loginRequest, "Accounts/Register", cancellationTokenSource.Token).ConfigureAwait(true);

                if (registrationResponse.Data == null)
                {
                    ErrorMessage = string.Format(TextProvider.GetValue("sign_up_failed"), registrationResponse.Code);
                    return;
                }

                if (registrationResponse.Data.ErrorCode != 0)
                {
                    // AlreadyAdded means the email is already registered and gets its own message;
                    // any other nonzero code uses the generic sign-up failure text.
                    if (registrationResponse.Data.ErrorCode == ErrorCodes.AlreadyAdded)
                    {
                        ErrorMessage = TextProvider.GetValue("identity_already_exists");
                        return;
                    }
                    ErrorMessage = string.Format(TextProvider.GetValue("sign_up_failed"), ErrorCodeHelper.GetErrorMessage(registrationResponse.Data.ErrorCode));
                    return;
                }

                DisplayView(ViewMode.Verify);
                InfoMessage = TextProvider.GetValue("verification_code_sent");
                return;
            }
            catch (Exception ex)
            {
                LoggerService.Error("SubmitIdentityReg", ex);
                ErrorMessage = string.Format(TextProvider.GetValue("sign_up_failed"), "EXCEPTION");
                return;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Returns the id that identifies this device to the server. It uses the cached field
        /// first, then the value stored under DeviceIdKey, and only when both are empty generates a
        /// new GUID and saves it, so the same id is reused across runs. On a failed save it returns
        /// null. Callers then replace the error set here with their own message.
        /// </summary>
        private async Task<string> GetDeviceId()
        {
            InfoMessage = string.Empty;
            ErrorMessage = string.Empty;
            if (string.IsNullOrEmpty(_deviceIdentity))
            {
                var deviceIdKeyValue = await _localDatabaseService.GetKeyValueAsync(DbConstants.DeviceIdKey);
                if (string.IsNullOrEmpty(deviceIdKeyValue?.Value))
                {
                    _deviceIdentity = Guid.NewGuid().ToString();
                    var resDevice = await _localDatabaseService.AddKeyValuePair(DbConstants.DeviceIdKey, _deviceIdentity);
                    if (resDevice)
                    {
                        return _deviceIdentity;
                    }
                    // Resetting the cache makes the next call try generating and saving again
                    // instead of returning an id that was never stored.
                    _deviceIdentity = null;
                    ErrorMessage = TextProvider.GetValue("identity_save_failed");
                    return null;
                }
                else
                {
                    _deviceIdentity = deviceIdKeyValue.Value;
                    return _deviceIdentity;
                }
            }
            else
            {
                return _deviceIdentity;
            }
        }

        /// <summary>
        /// Submits the verification code. It does not check IsBusy, only sets it, so repeated
        /// clicks can overlap.
        /// </summary>
        private async void SubmitCode()
        {
            InfoMessage = string.Empty;
            ErrorMessage = string.Empty;
            IsBusy = true;
            try
            {
                var deviceId = await GetDeviceId().ConfigureAwait(true);
                if (string.IsNullOrEmpty(deviceId))
                {
                    ErrorMessage = string.Format(TextProvider.GetValue("sign_up_failed"), "Get device id failed");
                    return;
                }
                // First use on a device generates a GUID logon code, encrypts it and stores it.
                // Later uses decrypt the stored value. If saving fails, the field is reset so the
                // next attempt starts over.
                if (string.IsNullOrEmpty(_deviceLogonCode))
                {
                    var deviceRegCheck = await _localDatabaseService.GetKeyValueAsync(DbConstants.DeviceLoginCodeKey).ConfigureAwait(true);
                    if (string.IsNullOrEmpty(deviceRegCheck?.Value))
                    {
                        _deviceLogonCode = Guid.NewGuid().ToString();
                        var encryptDeviceCode = _encryptionService.EncryptString(_deviceLogonCode, false);

                        var resDevice = await _localDatabaseService.AddKeyValuePair(DbConstants.DeviceLoginCodeKey, encryptDeviceCode).ConfigureAwait(true);
                        if (!resDevice)
                        {
                            _deviceLogonCode = null;
                            ErrorMessage = TextProvider.GetValue("identity_save_failed");
                            return;
                        }
                    }
                    else
                    {
                        _deviceLogonCode = _encryptionService.DecryptString(deviceRegCheck.Value, false);
                    }
                }

                // This check comes after the logon code is set up, so submitting an empty code
                // still creates and stores the logon code.
                if (string.IsNullOrEmpty(LoginCode))
                {
                    ErrorMessage = TextProvider.GetValue("verification_code_required");
                    return;
                }

                // Only a hash of the logon code is sent; the plain value stays on the device.
                var deviceLoginHash = StringCipher.GetHash(_deviceLogonCode);
                var identityVerificationRequest = new AccountVerificationRequest { Code = LoginCode, DeviceLoginCodeHash = deviceLoginHash, DeviceName = _deviceService.GetDeviceDescription(), Identity = Identity, DeviceUUID = deviceId };

                PushNotificationData pushData = null;
                // Push registration data, if any, is stored as JSON under PushNotificationKey; its
                // id, push type and device type are copied onto the request.
                var fireBaseToken = await _localDatabaseService.GetKeyValueAsync(DbConstants.PushNotificationKey).ConfigureAwait(true);
                if (!string.IsNullOrEmpty(fireBaseToken?.Value))
                {
                    pushData = JsonConvert.DeserializeObject<PushNotificationData>(fireBaseToken.Value);
                    identityVerificationRequest.PushnotificationId = pushData.PushId;
                    identityVerificationRequest.PushType = pushData.PushType;
                    identityVerificationRequest.DeviceType = pushData.DeviceType;
                }

                var cancellationTokenSource = new System.Threading.CancellationTokenSource();

                var identityVerificationResult = await _restService.Post<Response<Account>>(SettingsProvider.SafeIdApi, identityVerificationRequest, "Accounts/Verify", cancellationTokenSource.Token).ConfigureAwait(true);
                if (identityVerificationResult.Data == null)
                {
                    ErrorMessage = string.Format(TextProvider.GetValue("register_failed"), identityVerificationResult.Code);
                    return;
                }
                if (identityVerificationResult.Data.ErrorCode != 0)
                {
                    // InvalidCode and InvalidDevice each get their own message; the Verify panel
                    // stays shown so the user can retry or resend.
                    if (identityVerificationResult.Data.ErrorCode == ErrorCodes.InvalidCode)
                    {
                        ErrorMessage = TextProvider.GetValue("invalid_verification_code");
                        return;
                    }
                    else if (identityVerificationResult.Data.ErrorCode == ErrorCodes.InvalidDevice)
                    {
                        ErrorMessage = TextProvider.GetValue("invalid_device");
                        return;
                    }
                    ErrorMessage = string.Format(TextProvider.GetValue("register_failed"), ErrorCodeHelper.GetErrorMessage(identityVerificationResult.Data.ErrorCode));
                    return;
                }

                // After a successful verify, the push record is written again with SubmitedPushId
                // set to the id just sent to the server.
                if (pushData != null)
                {
                    await _localDatabaseService.AddKeyValuePair(DbConstants.PushNotificationKey, JsonConvert.SerializeObject(new PushNotificationData { DeviceType = pushData.DeviceType, PushId = pushData.PushId, PushType = pushData.PushType, SubmitedPushId = pushData.PushId }));
                }
                // The tokens go to the rest service and are then cleared from the account object,
                // so the JSON cached on the next line holds no tokens.
                _restService.SetTokens(identityVerificationResult.Data.Data.AccessToken, identityVerificationResult.Data.Data.RefreshToken);
                identityVerificationResult.Data.Data.AccessToken = null;
                identityVerificationResult.Data.Data.RefreshToken = null;
                var resAccount = await _cacheDataService.SaveKeyValue(DbConstants.DnServerUserKey, JsonConvert.SerializeObject(identityVerificationResult.Data.Data)).ConfigureAwait(true);
                // A failed cache save is reported as a local data failure, though the tokens have
                // already been handed to the rest service.
                if (!resAccount)
                {
                    ErrorMessage = string.Format(TextProvider.GetValue("register_failed"), "LOCAL_DATA");
                    return;
                }
                // Leaves this flow for the cloud backup key screen once the account is verified
                // and cached.
                await PlatformService.NavigateToAsync(typeof(CloudBackupKeyViewModel));
            }
            catch (Exception ex)
            {
                LoggerService.Error("SubmitCodeReg", ex);
                ErrorMessage = string.Format(TextProvider.GetValue("register_failed"), "EXCEPTION");
                return;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Saves the skip marker under DnOnlineAccountSkip and leaves the screen. If the save
        /// fails, the user stays here with a generic error. IsBusy is not used.
        /// </summary>
        private async void SkipRegistration()
        {
            var skip = await _cacheDataService.SaveKeyValue(DbConstants.DnOnlineAccountSkip, DbConstants.OnlineAccountSkipValue, false).ConfigureAwait(true);
            if (!skip)
            {
                ErrorMessage = TextProvider.GetValue("unknown_error");
                return;
            }
            await PlatformService.NavigateFromAsync();
        }

        /// <summary>
        /// Asks the server to send a fresh verification code to the email kept from the sign-in or
        /// sign-up form.
        /// </summary>
        private async void ResendVerificationCode()
        {
            InfoMessage = string.Empty;
            ErrorMessage = string.Empty;
            IsBusy = true;
            // This check runs before the try, so this path clears IsBusy itself; the finally block
            // below does not cover it.
            if (string.IsNullOrEmpty(Identity) || !Identity.Contains("@"))
            {
                ErrorMessage = TextProvider.GetValue("email_invalid_go_back_to_signin");
                IsBusy = false;
                return;
            }
            try
            {
                var request = new VerificationMessageRequest { Identity = Identity };
                request.DeviceName = _deviceService.GetDeviceDescription();
                var deviceId = await GetDeviceId().ConfigureAwait(true);
                if (string.IsNullOrEmpty(deviceId))
                {
                    ErrorMessage = string.Format(TextProvider.GetValue("failed_send_verification_code"), "Get device id failed");
                    return;
                }
                request.DeviceUUID = deviceId;

                var cancellationTokenSource = new System.Threading.CancellationTokenSource();
                var result = await _restService.Post<Response<bool>>(SettingsProvider.SafeIdApi, request, "UserIdentities/SendVerifyMessage", cancellationTokenSource.Token, true).ConfigureAwait(true);

                // Same handling as the other requests: null Data reports the response Code, and a
                // nonzero ErrorCode reports the mapped error text.
                if (result.Data == null)
                {
                    ErrorMessage = string.Format(TextProvider.GetValue("failed_send_verification_code"), result.Code);
                    return;
                }
                if (result.Data.ErrorCode != 0)
                {
                    ErrorMessage = string.Format(TextProvider.GetValue("failed_send_verification_code"), ErrorCodeHelper.GetErrorMessage(result.Data.ErrorCode));
                    return;
                }

                // Only the info message changes on success; the Verify panel and any typed
                // LoginCode are left as they are.
                InfoMessage = TextProvider.GetValue("verification_code_sent");
            }
            catch (Exception ex)
            {
                LoggerService.Error("ResendCodeReg", ex);
                ErrorMessage = string.Format(TextProvider.GetValue("failed_send_verification_code"), "EXCEPTION");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Panels chosen by DisplayView. Welcome is the first member, so it is also the default
        /// value _lastView holds until a form is submitted.
        /// </summary>
        private enum ViewMode
        {
            Welcome,
            SignUp,
            SignIn,
            Verify
        }
    }
}
