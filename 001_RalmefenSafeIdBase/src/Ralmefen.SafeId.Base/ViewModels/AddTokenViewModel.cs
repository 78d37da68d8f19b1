/*
 * Adds an authenticator token from a scanned QR code, a deep link or manual entry. Each source
 * becomes a token string passed to ValidateAndSaveTokenDataString, which decodes it and either
 * opens a decrypt-key popup or hands the token to SaveTokenInDbWithBusyControl. SaveTokenInDb
 * checks the token's unlock policy against the active one and may park the token in
 * PlatformService.TokenWaitingForPinUpdate while the user sets up or verifies a PIN. OnResume
 * later saves that parked token again. The save encrypts the secrets, stores the token through the
 * cache service and navigates back.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Ralmefen.SafeID.Common.Models;
using Ralmefen.SafeId.Base.Database;
using Ralmefen.SafeId.Base.Helpers;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Models;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.Utils;
using Ralmefen.SafeId.Base.Util;
using Newtonsoft.Json;

namespace Ralmefen.SafeId.Base.ViewModels
{
    public class AddTokenViewModel : BaseViewModel
    {
        private readonly ILocalDatabaseService _localDatabaseService;
        private readonly ICodeScanService _codeScanService;
        private readonly IEncryptionService _encryptionService;
        private readonly ILocalAuthenticateService _localAuthenticateService;
        private readonly ITokenSyncService _tokenSyncService;
        private readonly ICacheDataService _cacheDataService;
        private readonly IRestService _restService;

        /// <summary>
        /// Refreshed on each OnResume and inserted into the biometric prompts that SaveTokenInDb
        /// shows.
        /// </summary>
        private string _bioLoginType;
        /// <summary>
        /// Raw scanned or linked data kept while the decrypt popup is open; DecryptQRCode decodes
        /// it again with the entered key, and null means no decrypt is pending.
        /// </summary>
        private string _qrCodeData;
        private string _decryptKey;
        /// <summary>
        /// Stamp of the last deep link handled, so OnResume does not process the same navigation
        /// data twice.
        /// </summary>
        private Guid _navigationStamp;
        private bool _showManaulTokenDialog;
        private string _manualTokenValue;
        private string _accountName;
        private string _serialNumber;
        private string _secretKey;
        /// <summary>
        /// Static, so the busy flag is shared by every instance of this view model, and a save
        /// started from any instance is dropped while another is running.
        /// </summary>
        private static bool _tokenAddOnProgress;

        public AddTokenViewModel(
            ILoggerService loggerService,
            ILocalDatabaseService localDatabaseService,
            IPlatformService platformService,
            IEncryptionService encryptionService,
            ILocalAuthenticateService localAuthenticateService,
            ICodeScanService codeScanService, 
            ICacheDataService cacheDataService, 
            ITokenSyncService tokenSyncService, 
            IRestService restService,
            PinVerifyViewModel pinVerifyViewModel) :
            base(loggerService, platformService, "AddTokenVM")
        {
            _localDatabaseService = localDatabaseService;

            _codeScanService = codeScanService;
            _encryptionService = encryptionService;
            _localAuthenticateService = localAuthenticateService;
            _tokenSyncService = tokenSyncService;
            _cacheDataService = cacheDataService;
            _restService = restService;
            PinVerifyViewModel = pinVerifyViewModel;

            DecryptKeyApplyCommand = new ActionCommand(DecryptQRCode);
            CancelDecryptDialogCommand = new ActionCommand(CancelDecryptDialog);

            ScanQRCommand = new ActionCommand(QRCodeScan);
            // Expects the command parameter "show" or "hide"; any other string or a non-string
            // parameter leaves the dialog unchanged.
            ShowManualTokenDialogCommand = new ActionParamCommand(param =>
            {
                if (param is string actionType)
                {
                    switch (actionType)
                    {
                        case "show":
                            ShowManaulTokenDialog = true;
                            break;
                        case "hide":
                            ShowManaulTokenDialog = false;
                            break;
                    }
                }
            });

            SaveTokenCommand = new ActionCommand(async  () =>
            {
                ErrorMessage = string.Empty;
                // A manual token string is enough on its own; without it both SecretKey and
                // AccountName must be filled, while SerialNumber may stay empty.
                if (string.IsNullOrEmpty(ManualTokenValue) )
                {
                    if (string.IsNullOrEmpty(SecretKey) 
                        || string.IsNullOrEmpty(AccountName) )
                    {
                        ErrorMessage = TextProvider.GetValue("please_enter_token_data");
                        return;
                    }
                }
              
                // Token string passed on for decoding. In the otpauth fallback an account name "a
                // b" becomes "a%2Bb" in the path, because UrlEncode turns the space into '+' and
                // EscapeDataString then escapes the '+'.
                string value;
                if (!string.IsNullOrEmpty(ManualTokenValue))
                {
                    if (!ManualTokenValue.ToLower().StartsWith("otpauth://"))
                    {
                        //Backward compaitablity with the old apps
                        ManualTokenValue = $"otpauth://{ManualTokenValue}";
                    }
                    value = ManualTokenValue;
                }
                else
                {
                    // Only a secret of exactly 18 characters, all digits, selects the mobileid
                    // link; a 16-character secret, or one containing letters, falls to the otpauth
                    // branch.
                    if (SecretKey.Length == 18 && SecretKey.All(i => char.IsDigit(i)))
                    {
                        //This is likely a serial key of a mobile id profile
                        value = $"mobileid://www.vendor.example/mobileid/install?sn={System.Web.HttpUtility.UrlEncode(SerialNumber)}&seed={SecretKey}&accountname={System.Web.HttpUtility.UrlEncode(AccountName)}";
                    }
                    else
                    {
                        //Fallback to allow a 2FA token url in the data entry fields even though this option has not been made available on the user interface
                        //UriUtil reads the account name back through Uri.LocalPath and then RemoveUrlEncode, so it is escaped for both
                        value = $"otpauth://totp/{Uri.EscapeDataString(System.Web.HttpUtility.UrlEncode(AccountName))}?tksn={System.Web.HttpUtility.UrlEncode(SerialNumber)}&secret={SecretKey}";
                    }
                }
                
                // ConfigureAwait(true) keeps the continuation on the UI context for hiding the
                // dialog. The dialog also closes when decoding failed, because that path shows its
                // message and returns normally.
                await ValidateAndSaveTokenDataString(value).ConfigureAwait(true);
                ShowManaulTokenDialog = false;
            });

        }

        public PinVerifyViewModel PinVerifyViewModel { get; set; }
        public bool ShowManaulTokenDialog
        {
            get
            {
                return _showManaulTokenDialog;
            }
            set
            {
                _showManaulTokenDialog = value;
                OnPropertyChanged(nameof(ShowManaulTokenDialog));
            }
        }
        public string ManualTokenValue
        {
            get
            {
                return _manualTokenValue;
            }
            set
            {
                _manualTokenValue = value;
                OnPropertyChanged(nameof(ManualTokenValue));
            }
        }
        public string AccountName
        {
            get
            {
                return _accountName;
            }
            set
            {
                _accountName = value;
                OnPropertyChanged(nameof(AccountName));
            }
        }
        

        
        public string SerialNumber
        {
            get
            {
                return _serialNumber;
            }
            set
            {
                _serialNumber = value;
                OnPropertyChanged(nameof(SerialNumber));
            }
        }
        public string SecretKey
        {
            get
            {
                return _secretKey;
            }
            set
            {
                _secretKey = value;
                OnPropertyChanged(nameof(SecretKey));
            }
        }
        public bool TokenAddOnProgress
        {
            get
            {
                return _tokenAddOnProgress;
            }
            set
            {
                _tokenAddOnProgress = value;
                OnPropertyChanged(nameof(TokenAddOnProgress));
            }
        }
        public ICommand DecryptKeyApplyCommand { get; set; }
        public ICommand CancelDecryptDialogCommand { get; set; }
        public ICommand ShowManualTokenDialogCommand { get; set; }
        public ICommand ScanQRCommand { get; set; }
        public ICommand SaveTokenCommand { get; set; }


        /// <summary>
        /// Invoked just before the PIN verification view is shown, when a key-2 token needs the PIN
        /// entered.
        /// </summary>
        public Action PinUnlockViewShowCallback { get; set; }
        public string DecryptKey
        {
            get
            {
                return _decryptKey;
            }
            set
            {
                _decryptKey = value;
                OnPropertyChanged(nameof(DecryptKey));
            }
        }

        /// <summary>
        /// Plain auto-property; every writer raises the change notification itself after setting
        /// it.
        /// </summary>
        public bool DecryptCodePopupVisible { get; set; }

        protected override async Task<bool> LoadDataAsync(bool force = false)
        {
            // Prepares the embedded PIN view model, since SaveTokenInDb may call
            // DisplayAndVerifyPin on it.
            await PinVerifyViewModel.Setup();
            return true;
        }

        /// <summary>
        /// A parked token takes precedence: when one exists it is saved again, and any pending deep
        /// link waits for a later resume.
        /// </summary>
        public async void OnResume()
        {
            _bioLoginType = _cacheDataService.GetBioLoginType();

            if (PlatformService.TokenWaitingForPinUpdate != null)
            {
                await SaveTokenInDbWithBusyControl(PlatformService.TokenWaitingForPinUpdate);
                return;
            }
            // Only a non-empty link with a new stamp is handled. The stamp is stored and the
            // platform's navigation URL is cleared before decoding, so a repeated resume does not
            // add the token twice.
            var (stamp, deepUrl) = PlatformService.GetNavigationData();
            if (!string.IsNullOrEmpty(deepUrl) && stamp != _navigationStamp)
            {
                _navigationStamp = stamp;
                PlatformService.NavigateToUrl(null);

                await ValidateAndSaveTokenDataString(deepUrl);
            }
        }
        
        /// <summary>
        /// Second step for an encrypted code: decodes the stored data with DecryptKey. On a decode
        /// error _qrCodeData is kept, so the user can try another key without rescanning; on
        /// success it is cleared before saving.
        /// </summary>
        public async void DecryptQRCode()
        {
            ErrorMessage = string.Empty;
            if (_qrCodeData == null)
                return;
            if (string.IsNullOrEmpty(DecryptKey))
            {
                ErrorMessage = TextProvider.GetValue("enter_decrypt_key");
                return;
            }
            
            var decodedTokenInfo = UriUtil.DecodeString(LoggerService, _qrCodeData, DecryptKey);
            if (!string.IsNullOrEmpty(decodedTokenInfo.ErrorMessage))
            {
                PlatformService.ShowInformationMessage(TextProvider.GetValue("action_failed"),
                    TextProvider.GetValue(decodedTokenInfo.ErrorMessage));
                return;
            }
            _qrCodeData = null;
            await SaveTokenInDbWithBusyControl(decodedTokenInfo.Token).ConfigureAwait(true);
           
            // The popup is hidden after the save attempt, including when the busy guard skipped
            // the save or the save failed.
            DecryptCodePopupVisible = false;
            OnPropertyChanged(nameof(DecryptCodePopupVisible));
        }

        private async void QRCodeScan()
        {
            ErrorMessage = string.Empty;
            // Clears any pending encrypted data, so a new scan never pairs with an old decrypt
            // popup.
            _qrCodeData = null;
            var scanedData = await _codeScanService.ScanQRCodeAsync().ConfigureAwait(true);
            if (string.IsNullOrEmpty(scanedData))
            {
                PlatformService.ShowInformationMessage(TextProvider.GetValue("action_failed"),
                            TextProvider.GetValue("qr_code_read_failed"));
                return;
            }
            await ValidateAndSaveTokenDataString(scanedData);
        }

        /// <summary>
        /// Shared entry for scanned codes, deep links and manual entry. With a null key an
        /// encrypted payload only reports DecryptRequired; the raw string is then kept and the
        /// popup opened, and DecryptQRCode finishes the job.
        /// </summary>
        private async Task ValidateAndSaveTokenDataString(string qrCode)
        {
            var decodedTokenInfo = UriUtil.DecodeString(LoggerService, qrCode, null);
            if (!string.IsNullOrEmpty(decodedTokenInfo.ErrorMessage))
            {
                PlatformService.ShowInformationMessage(TextProvider.GetValue("action_failed"),
                    TextProvider.GetValue(decodedTokenInfo.ErrorMessage));
                return;
            }

            if (decodedTokenInfo.DecryptRequired)
            {
                DecryptKey = string.Empty;
                _qrCodeData = qrCode;
                DecryptCodePopupVisible = true;
                OnPropertyChanged(nameof(DecryptCodePopupVisible));
                return;
            }

            await SaveTokenInDbWithBusyControl(decodedTokenInfo.Token).ConfigureAwait(true);
        }


        /// <summary>
        /// Dropping _qrCodeData makes a later DecryptKeyApplyCommand return at once until a new
        /// encrypted code arrives.
        /// </summary>
        private void CancelDecryptDialog()
        {
            ErrorMessage = string.Empty;
            _qrCodeData = null;
            DecryptCodePopupVisible = false;
            OnPropertyChanged(nameof(DecryptCodePopupVisible));
        }

        /// <summary>
        /// Returns at once if a save is already running. Any exception from SaveTokenInDb becomes a
        /// generic failure message, and the finally block clears the flag so the next attempt can
        /// run.
        /// </summary>
        private async Task SaveTokenInDbWithBusyControl(TokenModel token)
        {
            if (TokenAddOnProgress)
            {
                return;
            }
            try
            {
                TokenAddOnProgress = true;
                await SaveTokenInDb(token);
            }
            catch (Exception )
            {
                PlatformService.ShowInformationMessage(TextProvider.GetValue("action_failed"), TextProvider.GetValue("save_token_failed"));
            }
            finally
            {
                TokenAddOnProgress = false;
            }
        }

        private async Task SaveTokenInDb(TokenModel token)
        {
            // A fresh Id is given on every save attempt, including retries after the PIN flow.
            token.Id = Guid.NewGuid();
           
            bool isKey2 = false;
            // Tokens with an unlock mode are encrypted with key 2 and must fit the app policy. The
            // checks below run in order, and each prompt returns early after parking the token on
            // Yes, so OnResume can retry once settings are done; on No nothing is saved.
            if (token.TkAuth != UnlockMode.None)
            {
                isKey2 = true;
                //Figure out the merged poilcy for the token
                bool updateRequired;
                bool bioUpdateRequired;
                Policy mergedPolicy;
                bool policyChanged;

                // The helper merges the active policy with the token's requirements and reports
                // whether the PIN or biometrics must change; if it throws, nothing is saved.
                try
                {
                    (updateRequired, bioUpdateRequired, mergedPolicy, policyChanged) =
                       PinHelper.DnIsPolicyUpdateRequired(PlatformService.ActivePolicy, token);
                }
                catch (Exception )
                {
                    PlatformService.ShowInformationMessage(TextProvider.GetValue("action_failed"), TextProvider.GetValue("cannot_get_active_policy_restrat_app"));
                    return;
                }
               

                // No biometric change is requested when the device lacks local authentication or
                // biometrics are already set up.
                if (!_cacheDataService.GetCanSupportLocalAuthentication())
                {
                    bioUpdateRequired = false;
                }

                if (await _cacheDataService.GetBiometricAuthSetup())
                {
                    bioUpdateRequired = false;
                }

                var mergeRequestPolicy = new SettingsAction()
                {
                    Policy = mergedPolicy,
                    BiometricUpdateRequired = bioUpdateRequired,
                    PinUpdateRequired = updateRequired
                };

                // With no PIN yet, the user is asked to create one; on Yes the settings page opens
                // with the merged policy request.
                if (!PlatformService.IsPinSetuped)
                {
                    PlatformService.DisplayYesNo(
                        bioUpdateRequired
                            ? string.Format(TextProvider.GetValue("token_requries_pin_bio"), _bioLoginType) 
                            : TextProvider.GetValue("token_requries_pin"),
                        bioUpdateRequired
                            ? string.Format(TextProvider.GetValue("token_requries_pin_message_bio"), _bioLoginType)
                            : TextProvider.GetValue("token_requries_pin_message"),
                        async result =>
                        {
                            if (result)
                            {
                                PlatformService.TokenWaitingForPinUpdate = token;
                                await PlatformService.NavigateToAsync(typeof(SettingsHomeViewModel), mergeRequestPolicy, false, false);
                            }
                        }, "Yes", "No");

                    return;
                }

                // An existing PIN that the merged policy requires to change goes through the same
                // prompt-and-park flow.
                if (updateRequired)
                {
                    PlatformService.DisplayYesNo(
                        bioUpdateRequired
                            ? string.Format(TextProvider.GetValue("pin_update_requires_bio"), _bioLoginType)
                            : TextProvider.GetValue("pin_update_requires"),
                        bioUpdateRequired
                            ? string.Format(TextProvider.GetValue("pin_update_requires_message_bio"), _bioLoginType)
                            : TextProvider.GetValue("pin_update_requires_message"),
                        async result =>
                        {
                            if (result)
                            {
                                PlatformService.TokenWaitingForPinUpdate = token;
                                await PlatformService.NavigateToAsync(typeof(SettingsHomeViewModel), mergeRequestPolicy, false, false);
                            }
                        }, "Yes", "No");

                    return;
                }

                if (bioUpdateRequired)
                {
                    PlatformService.DisplayYesNo(
                        string.Format(TextProvider.GetValue("bio_update_requires"), _bioLoginType),
                            string.Format(TextProvider.GetValue("bio_update_requires_message"), _bioLoginType),
                        async result =>
                        {
                            if (result)
                            {
                                PlatformService.TokenWaitingForPinUpdate = token;
                                await PlatformService.NavigateToAsync(typeof(SettingsHomeViewModel), mergeRequestPolicy, false, false);
                            }
                        }, "Yes", "No");

                    return;
                }

                // A merged policy that needs no user change is saved as JSON under the active
                // policy key and applied in memory. The interaction event and timer are then set
                // again under the new values.
                if (policyChanged)
                {
                    await _localDatabaseService
                        .AddKeyValuePair(DbConstants.ActivePolicyKey, JsonConvert.SerializeObject(mergedPolicy))
                        .ConfigureAwait(true);

                    PlatformService.ActivePolicy = mergedPolicy;
                    PlatformService.SetAppInteractionEventAndTimer();
                }

                // A PIN exists but key 2 is empty, so the PIN must be entered first. The token is
                // parked; the callback clears it on cancel and then calls OnResume, which saves
                // the parked token only if it is still set.
                if (PlatformService.IsPinSetuped && string.IsNullOrEmpty(_encryptionService.GetKey2()))
                {
                    PlatformService.TokenWaitingForPinUpdate = token;
                    if (PinUnlockViewShowCallback != null)
                    {
                        PinUnlockViewShowCallback();
                    }

                    PinVerifyViewModel.DisplayAndVerifyPin(true, false,
                        null, (model, cancelled) =>
                        {
                            if (cancelled)
                            {
                                PlatformService.TokenWaitingForPinUpdate = null;
                            }

                            OnResume();
                        });

                    return;
                }
            }

            // Hostsecret is optional and stays null when empty. Both secrets are encrypted up
            // front, but the token keeps the plain values until after the backup call below.
            string hostSecret = null;

            if (!string.IsNullOrEmpty(token.Hostsecret))
            {
                hostSecret = _encryptionService.EncryptString(token.Hostsecret, isKey2);
            }

            string secret = _encryptionService.EncryptString(token.Secret, isKey2);


            // Colours are picked at random for each token.
            var colors = ColorHelper.GetRandomColors();
            token.BackgroundColor = colors.Item1;
            token.TextColor = colors.Item2;

            //Some organizations including Microsoft report organisationname:useremail in the user name field
            //To extract user name on those organizations use this section
            if (token.AccountName.Contains(":"))
            {
                var split = token.AccountName.Split(':');
                // "Team:jo" gives organisation "Team" (only if none is set) and account "jo".
                // "jo@mail:x" is kept because the first part contains '@', and "a:b:c" is kept
                // because it splits into three parts.
                if (split.Length == 2
                    && !(split[0].Contains("@")))
                {
                    if (string.IsNullOrEmpty(token.OrganisationName))
                    {
                        token.OrganisationName = split[0];
                    }

                    token.AccountName = split[1];
                }
            }

            // Known platform images are applied first. The well-known company lookup runs only if
            // the icon or the logo is still empty, and it fills only the empty one.
            token.Appicon = UriUtil.CheckForKnownPlatformImages(PlatformService, token, token.Appicon, true);
            token.Applogo = UriUtil.CheckForKnownPlatformImages(PlatformService, token, token.Applogo, false);

            WellKnownCompany knownCompany = null;
            if (string.IsNullOrEmpty(token.Appicon) || string.IsNullOrEmpty(token.Applogo))
            {
                knownCompany = await GetImageUrls(token.Issuer, token.OrganisationName);
                if (knownCompany != null)
                {
                    if (string.IsNullOrEmpty(token.Appicon))
                    {
                        token.Appicon = knownCompany.IconUrl;
                    }
                    if (string.IsNullOrEmpty(token.Applogo))
                    {
                        token.Applogo = knownCompany.LogoUrl;
                    }
                }
            }

            // Creation time is stored as UTC ticks.
            token.CreatedTime = DateTime.UtcNow.Ticks;
            // Server backup runs only when the token asks for it and a backup key exists. A failed
            // backup marks the token WaitingForSync instead of failing the save.
            if (token.TkBak && _encryptionService.IsServerBackupKeySetup())
            {
                var isBackupCreatedOnServer = await _tokenSyncService.BackupToken(token);
                if (isBackupCreatedOnServer)
                {
                    token.IsBackuped = true;
                    token.LastBackupTime = DateTimeOffset.UtcNow.AddSeconds(25).Ticks;
                    token.WaitingForSync = false;
                }
                else
                {
                    token.WaitingForSync = true;
                }
            }

            // The plain secrets go to the cache as separate arguments, while the token itself
            // carries the encrypted values.
            var decryptedSecret = token.Secret;
            var decryptedHostSecret = token.Hostsecret;
            //Encrypted secrets
            token.Secret = secret;
            token.Hostsecret = hostSecret;

            if (await _cacheDataService.AddToken(token, decryptedSecret, decryptedHostSecret).ConfigureAwait(true))
            {
                var message = TextProvider.GetValue("token_added");
                // TkExp is read as UTC ticks, so any positive value is appended to the success
                // message as a date.
                if (token.TkExp > 0)
                {
                    message += $". This token will expire on {new DateTime(token.TkExp, DateTimeKind.Utc)}";
                }
                PlatformService.ShowInformationMessage(TextProvider.GetValue("action_success"), message);
            }
            else
            {
                PlatformService.ShowInformationMessage(TextProvider.GetValue("action_failed"), TextProvider.GetValue("save_token_failed"));
            }

            // Runs whether AddToken succeeded or not: the parked token and the manual entry are
            // cleared, TokenAdded is set and the page navigates back.
            PlatformService.TokenWaitingForPinUpdate = null;
            ManualTokenValue = string.Empty;
            PlatformService.TokenAdded = true;
            await PlatformService.NavigateFromAsync();
        }

        /// <summary>
        /// The issuer name is preferred and the organisation name is the fallback; with both empty
        /// no request is made. A response without an icon URL counts as no match, even if it
        /// carries a logo.
        /// </summary>
        private async  Task<WellKnownCompany> GetImageUrls(string issuerName, string organizationName)
        {
            var nameToLookFor = string.Empty;
            if (string.IsNullOrEmpty(issuerName))
            {
                if (string.IsNullOrEmpty(organizationName))
                {
                    return null;
                }
                nameToLookFor = organizationName;
            }
            else
            {
                nameToLookFor = issuerName;
            }

            var ctx = new System.Threading.CancellationTokenSource();
            var response = await _restService.Get<WellKnownCompany>(SettingsProvider.SafeIdApi, $"WellKnownCompany?name={Uri.EscapeDataString(nameToLookFor)}",
                ctx.Token, true);

            if (string.IsNullOrEmpty(response?.Data?.IconUrl))
            {
                return null;
            }

            return response.Data;
        }
    }
}
