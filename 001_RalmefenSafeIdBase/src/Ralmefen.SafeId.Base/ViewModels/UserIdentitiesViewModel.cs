/*
 * Drives a screen where a signed-in user lists, adds, verifies, deletes and makes primary their
 * email identities against a remote API, backed by a local key-value cache. LoadDataAsync first
 * looks for a cached user account; without one it hides the toolbar items and routes to account
 * registration, otherwise it shows the cached identity list or falls back to LoadRemoteData. Each
 * identity row calls back into SelectItem, which records the selection and dispatches to the
 * delete, verify or make-primary flow. Adding an identity takes two steps: SubmitIdentity posts
 * the address so a code is sent, then SubmitCode posts that code, with ResendCode asking for
 * another. Each successful change reloads the list from the server, which rewrites the cache, and
 * GetDeviceId supplies the persisted device id these requests carry.
 */
using Ralmefen.SafeId.Base.Database;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Helpers;
using Ralmefen.SafeId.Base.ItemViewModels;
using Ralmefen.SafeId.Base.Models;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.Utils;
using Ralmefen.SafeID.Common.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json;

namespace Ralmefen.SafeId.Base.ViewModels
{
    /// <summary>
    /// Holds both the identity list and the add/verify form state; the form properties Identity,
    /// ConfirmIdentity, LoginCode and IdentityVisible are shared by the add, resend and verify
    /// flows, so each flow resets the fields it relies on before using them.
    /// </summary>
    public class UserIdentitiesViewModel : HomeNavBaseViewModel
    {
        private readonly ILocalDatabaseService _localDatabaseService;
        private readonly IRestService _restService;        
        private readonly IDeviceService _deviceService;
        private readonly ICacheDataService _cacheDataService;

        /// <summary>
        /// Replaced wholesale by each load rather than edited in place, except for the Clear when
        /// the server returns an empty list.
        /// </summary>
        List<IdentityItemViewModel> _identities = new List<IdentityItemViewModel>();
        bool _identityAddDisplay;
        string _identity;
        string _confirmIdentity;
        bool _identityVisible;
        string _loginCode;
        /// <summary>
        /// Remembers the device id after the first lookup so later requests skip the database read;
        /// it stays null until GetDeviceId succeeds.
        /// </summary>
        string _deviceIdentity;
        IdentityItemViewModel _selectedIdentity;
        bool _isIdentityManageVisible;
        string _infoMessage;

        /// <summary>
        /// Wires every command to its handler; the handlers are async void methods that report
        /// problems through ErrorMessage or alerts, while LoadFromRemoteCommand wraps a Task so the
        /// refresh can be awaited.
        /// </summary>
        public UserIdentitiesViewModel(ILoggerService loggerService, 
                                        ILocalDatabaseService localDatabaseService,
                                        IPlatformService platformService,
                                        IDeviceService deviceService,
                                        ICacheDataService cacheDataService,
                                        IRestService restService) : base (loggerService, platformService, "MyAccountVM") 
        {
            _localDatabaseService = localDatabaseService;
            _restService = restService;            
            _deviceService = deviceService;
            _cacheDataService = cacheDataService;

            // Clears every form field and shows the panel with the address inputs visible, so a
            // new address always starts from a blank form.
            ShowAddIdentityCommand = new ActionCommand(() =>
            {
                Identity = string.Empty;
                ConfirmIdentity = string.Empty;
                LoginCode = string.Empty;
                ErrorMessage = string.Empty;
                IdentityAddDisplay = true;
                IdentityVisible = true;
            });

            // Hides the panel but leaves Identity and LoginCode as they were; the next
            // ShowAddIdentityCommand or VerifyIdentity overwrites them.
            CancelAddIdentityCommand = new ActionCommand(() =>
            {
                ErrorMessage = string.Empty;
                IdentityAddDisplay = false;
            });

            SubmitIdentityCommand = new ActionCommand(() => SubmitIdentity());

            SubmitLoginCodeCommand = new ActionCommand(() => SubmitCode());
            ResendCodeCommand = new ActionCommand(() => ResendCode());
            VerifyItemCommand = new ActionCommand(() => VerifyIdentity());
            DeleteItemCommand = new ActionCommand(() => DeleteItem());
            // Clearing the selection here means later code that reads SelectedIdentity must run
            // only after a row has set it again through SelectItem.
            CloseIdentityManageCommand = new ActionCommand(() => 
            {
                SelectedIdentity = null;
                IsIdentityManageVisible = false;
            });

            LoadFromRemoteCommand = new AsyncCommand(LoadRemoteData);
        }

        public List<IdentityItemViewModel> IdentitiesList => _identities;
        /// <summary>
        /// Builds a new collection from _identities on every read, so the view sees changes only
        /// when OnPropertyChanged(nameof(Identities)) is raised, and edits to the returned
        /// collection never reach _identities.
        /// </summary>
        public ObservableCollection<IdentityItemViewModel> Identities => new ObservableCollection<IdentityItemViewModel>(_identities);
        /// <summary>
        /// Invoked by LoadDataAsync without a null check, so the view must assign it before data
        /// loads; true shows the toolbar items and false hides them.
        /// </summary>
        public Action<bool> AddToolbarItemsCallback { get; set; }
        public ICommand LoadFromRemoteCommand { get; private set; }
        public ICommand SaveUserDetailsCommand { get; set; }
        public ICommand ShowAddIdentityCommand { get; set; }

        public ICommand SubmitIdentityCommand { get; private set; }
        public ICommand SubmitLoginCodeCommand { get; private set; }
        public ICommand CancelAddIdentityCommand { get; private set; }
        public ICommand ResendCodeCommand { get; private set; }
        public ICommand VerifyItemCommand { get; private set; }
        public ICommand DeleteItemCommand { get; private set; }
        public ICommand CloseIdentityManageCommand { get; private set; }

        public bool IdentityAddDisplay
        {
            get { return _identityAddDisplay; }
            // Every show or hide of the add panel also clears ErrorMessage, so a stale error never
            // carries over into the next attempt.
            set { _identityAddDisplay = value; ErrorMessage = string.Empty; OnPropertyChanged(nameof(IdentityAddDisplay)); }
        }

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
            set { _identity = value; OnPropertyChanged(nameof(Identity)); }
        }

        public string ConfirmIdentity
        {
            get => _confirmIdentity;
            set { _confirmIdentity = value; OnPropertyChanged(nameof(ConfirmIdentity)); }
        }

        public bool IdentityVisible
        {
            get => _identityVisible;
            set { _identityVisible = value; OnPropertyChanged(nameof(IdentityVisible)); }
        }

        public string LoginCode
        {
            get => _loginCode;
            set { _loginCode = value; OnPropertyChanged(nameof(LoginCode)); }
        }

        public IdentityItemViewModel SelectedIdentity
        {
            get => _selectedIdentity;
            set { _selectedIdentity = value; OnPropertyChanged(nameof(SelectedIdentity)); }
        }

        public bool IsIdentityManageVisible
        {
            get => _isIdentityManageVisible;
            set { _isIdentityManageVisible = value; OnPropertyChanged(nameof(IsIdentityManageVisible)); }
        }

        /// <summary>
        /// Has no change notification of its own; the loaders raise OnPropertyChanged for it after
        /// assigning it.
        /// </summary>
        public string LastSyncTime { get; set; }

        /// <summary>
        /// Returns true when the screen was settled by a redirect, a prompt or the local cache, and
        /// false when it had to fetch from the server; for example, a signed-in user with no cached
        /// list record gets LoadRemoteData and a false result.
        /// </summary>
        protected override async Task<bool> LoadDataAsync(bool force = false)
        {
            var userDetail = await _cacheDataService.GetUser().ConfigureAwait(true);
            if (userDetail == null)
            {
                // With no cached user, the skip flag decides the route: if the user never skipped
                // account creation they go straight to registration, otherwise they are asked
                // first and stay on this screen if they answer No.
                var accountSkipped = await _cacheDataService.GetOnlineAccountSkip().ConfigureAwait(true);
                if (!accountSkipped)
                {
                    PlatformService.BeginInvokeOnMainThread(() =>
                    {
                        AddToolbarItemsCallback(false);
                    });
                    PlatformService.NavigateToOnUI(typeof(RegisterOnlineAccountViewModel));
                    return true;
                }

                PlatformService.BeginInvokeOnMainThread(() =>
                {
                    AddToolbarItemsCallback(false);
                });
                PlatformService.DisplayYesNoOnUI(TextProvider.GetValue("online_account_need_title"), TextProvider.GetValue("online_account_need_message"), (result) => 
                {
                    if (result)
                    {
                        PlatformService.NavigateToOnUI(typeof(RegisterOnlineAccountViewModel));
                    }
                }, "Yes", "No");
                return true;                
            }

            // Only a signed-in user gets the toolbar items shown.
            PlatformService.BeginInvokeOnMainThread(() =>
            {
                AddToolbarItemsCallback(true);
            });

            // The cached record holds the identity list together with the time it was synced; a
            // missing record or an empty value falls through to the server fetch below.
            var identityListRecord = await _localDatabaseService.GetKeyValueAsync(DbConstants.RemoteIdentitiesListKey);
            if (!string.IsNullOrEmpty(identityListRecord?.Value))
            {
                var cachedIdentities = JsonConvert.DeserializeObject<RemoteCacheItem<UserIdentity>>(identityListRecord.Value);

                // Each row receives SelectItem as its callback, which is how a row's delete,
                // verify or make-primary action reaches this view model.
                _identities = cachedIdentities.Data.Select(i => new IdentityItemViewModel(i, SelectItem)).ToList();
                LastSyncTime = StringHelper.GetFormattedSyncTime(cachedIdentities.SyncedTime);

                // Notifications for LastSyncTime and Identities are raised through the main thread
                // so the bound view refreshes both.
                PlatformService.BeginInvokeOnMainThread(() =>
                {
                    OnPropertyChanged(nameof(LastSyncTime));
                    OnPropertyChanged(nameof(Identities));
                });

                return true;
            }

            await LoadRemoteData();
            return false;
        }

        /// <summary>
        /// Handles three server outcomes: a non-empty list rebuilds the rows and rewrites the cache
        /// stamped with the current time; an empty non-null list clears the rows but does not
        /// rewrite the cache record or LastSyncTime; null Data leaves the current rows untouched.
        /// For example, a reply of two identities yields two rows and a fresh sync time.
        /// </summary>
        async Task LoadRemoteData()
        {
            PlatformService.BeginInvokeOnMainThread(() => 
            {
                // IsBusy is set on the main thread here and cleared in the final main-thread
                // block, so the busy indicator brackets the whole fetch.
                IsBusy = true;
            });
                     
            var tokenSource = new CancellationTokenSource();
            var requestResponse = await _restService.Get<List<UserIdentity>>(SettingsProvider.SafeIdApi, "useridentities", tokenSource.Token, true);
            if (requestResponse.Data?.Count > 0)
            {
                _identities = requestResponse.Data.Select(i => new IdentityItemViewModel(i, SelectItem)).ToList();

                await _localDatabaseService.AddKeyValuePair(DbConstants.RemoteIdentitiesListKey, JsonConvert.SerializeObject(new RemoteCacheItem<UserIdentity>() { SyncedTime = DateTimeOffset.Now, Data = requestResponse.Data }));
                LastSyncTime = StringHelper.GetFormattedSyncTime(DateTimeOffset.Now);
            }
            else if (requestResponse.Data != null)
            {
                _identities.Clear();
            }

            PlatformService.BeginInvokeOnMainThread(() =>
            {
                OnPropertyChanged(nameof(LastSyncTime));
                OnPropertyChanged(nameof(Identities));
                IsBusy = false;
            });
        }

        /// <summary>
        /// Sets the selection before dispatching because DeleteItem, VerifyIdentity and
        /// SetAsPrimary all read SelectedIdentity; a non-string parameter or an unknown command
        /// only selects the row.
        /// </summary>
        void SelectItem(IdentityItemViewModel obj, object param)
        {
            SelectedIdentity = obj;

            if (param is string cmd)
            {
                switch(cmd)
                {
                    case "delete":
                        DeleteItem();
                        break;
                    case "verify":
                        VerifyIdentity();
                        break;
                    case "make_primary":
                        SetAsPrimary();
                        break;
                }
            }
        }

        /// <summary>
        /// Shows the selected address in the confirmation text; only a Yes answer reaches
        /// DeleteIdentity, and a No leaves the selection in place.
        /// </summary>
        void DeleteItem()
        {
            PlatformService.DisplayYesNo(TextProvider.GetValue("delete_identity_title"), string.Format(TextProvider.GetValue("delete_identity_msg"), SelectedIdentity.Identity), (result) =>
            {
                if (result)
                {
                    DeleteIdentity();
                }
            }, "Yes", "No");
        }

        /// <summary>
        /// Copies the selected address into Identity before the selection is cleared at the end,
        /// then reopens the add panel with the address inputs hidden so only the code entry shows;
        /// moving the last line earlier would leave nothing to copy.
        /// </summary>
        void VerifyIdentity()
        {
            LoginCode = string.Empty;
            Identity = _selectedIdentity.Identity;
            IsIdentityManageVisible = false;
            IdentityAddDisplay = true;
            IdentityVisible = false;
            SelectedIdentity = null;
        }

        /// <summary>
        /// Exits quietly when no user is cached or a request is already running, so repeated taps
        /// while busy are ignored; the validation returns inside try, so finally clears IsBusy on
        /// every exit after it was set.
        /// </summary>
        async void SubmitIdentity()
        {
            ErrorMessage = string.Empty;
            InfoMessage = string.Empty;

            var userDetail = await _cacheDataService.GetUser();
            if (userDetail == null)
            {
                return;
            }

            if(IsBusy)
            {
                return;
            }

            IsBusy = true;

            try
            {                
                if (string.IsNullOrEmpty(Identity))
                {
                    ErrorMessage = TextProvider.GetValue("enter_identity");
                    return;
                }

                // The only format check is the presence of '@'; anything else is left to the
                // server.
                if (!Identity.Contains('@'))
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

                var identity = new UserIdentity
                {
                    IdType = IdType.Email,
                    Identity = Identity,                    
                    UserId = userDetail.Id
                };

                // A device id is required; GetDeviceId sets its own error on a storage failure,
                // which the message here then replaces.
                var deviceid = await GetDeviceId()
                                        .ConfigureAwait(true);
                if (string.IsNullOrEmpty(deviceid))
                {
                    ErrorMessage = string.Format(TextProvider.GetValue("sign_in_failed"), "Get device id failed");
                    return;
                }

                identity.VerifyRequestDeviceUUID = deviceid;
                identity.DeviceName = _deviceService.GetDeviceDescription();

                var tokenSource = new CancellationTokenSource();
                var requestResponse = await _restService.Post<Response<bool>>(SettingsProvider.SafeIdApi, identity, "UserIdentities", tokenSource.Token, true)
                                                        .ConfigureAwait(true);

                // Null Data reports the transport Code; a non-zero ErrorCode gets a dedicated
                // message for AlreadyAdded and a generic formatted one otherwise; zero means a
                // code was sent.
                if (requestResponse.Data == null)
                {
                    ErrorMessage = string.Format(TextProvider.GetValue("add_identity_failed"), requestResponse.Code);
                    return;
                }
                else if (requestResponse.Data.ErrorCode != 0)
                {
                    if(requestResponse.Data.ErrorCode == ErrorCodes.AlreadyAdded)
                        ErrorMessage = TextProvider.GetValue("identity_already_exists_add_id");
                    else
                        ErrorMessage = string.Format(TextProvider.GetValue("add_identity_failed"), ErrorCodeHelper.GetErrorMessage(requestResponse.Data.ErrorCode));
                }
                else
                {
                    // On success the address inputs are hidden so the panel shows only code entry,
                    // and the list reloads so the new, still unverified identity appears.
                    LoginCode = string.Empty;
                    IdentityVisible = false;
                    InfoMessage = TextProvider.GetValue("verification_code_sent");
                    await LoadRemoteData();
                }
            }
            catch(Exception ex)
            {
                LoggerService.Error(nameof(SubmitIdentity), ex);
                ErrorMessage = string.Format(TextProvider.GetValue("add_identity_failed"), "EXCEPTION");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Has no busy guard and no try/finally, so every exit path clears IsBusy itself. An
        /// Identity made only of digits and '+' skips the '@' check; an empty string also satisfies
        /// All and takes that branch. Both branches build the same request.
        /// </summary>
        async void ResendCode()
        {
            ErrorMessage = string.Empty;
            InfoMessage = string.Empty;

            IsBusy = true;

            VerificationMessageRequest verifyRequest;
            if (Identity.All(i => char.IsDigit(i) || i == '+'))
            {
                verifyRequest = new VerificationMessageRequest()
                {
                    Identity = Identity
                };
            }
            else
            {
                if (!Identity.Contains('@'))
                {
                    ErrorMessage = TextProvider.GetValue("enter_valid_identity");
                    IsBusy = false;
                    return;
                }

                verifyRequest = new VerificationMessageRequest()
                {
                    Identity = Identity
                };
            }

            // The device name and device id travel with the request just as in SubmitIdentity.
            verifyRequest.DeviceName = _deviceService.GetDeviceDescription();
            var deviceid = await GetDeviceId()
                                    .ConfigureAwait(true);

            if (string.IsNullOrEmpty(deviceid))
            {
                ErrorMessage = string.Format(TextProvider.GetValue("failed_send_verification_code"), "Get device id failed");
                IsBusy = false;
                return;
            }

            verifyRequest.DeviceUUID = deviceid;

            var tokenSource = new CancellationTokenSource();
            // Posts to the SendVerifyMessage endpoint; the failure messages reuse the
            // add_identity_failed text with either the transport Code or the mapped error text.
            var requestResponse = await _restService.Post<Response<bool>>(SettingsProvider.SafeIdApi, verifyRequest, "UserIdentities/SendVerifyMessage", tokenSource.Token, true)
                                                    .ConfigureAwait(true);
            if (requestResponse.Data == null)
            {
                ErrorMessage = string.Format(TextProvider.GetValue("add_identity_failed"), requestResponse.Code);
                IsBusy = false;
                return;
            }
            else if (requestResponse.Data.ErrorCode != 0)
            {
                ErrorMessage = string.Format(TextProvider.GetValue("add_identity_failed"), ErrorCodeHelper.GetErrorMessage(requestResponse.Data.ErrorCode));                
                IsBusy = false;
            }
            else
            {                
                // On success the address inputs are hidden and the sent-code notice is shown,
                // leaving the user on code entry.
                IsBusy = false;
                IdentityVisible = false;
                InfoMessage = TextProvider.GetValue("verification_code_sent");
            }
        }

        /// <summary>
        /// Verifies the code for whatever address is in Identity, which SubmitIdentity or
        /// VerifyIdentity left there. A null cached user throws when Id is read, and the catch then
        /// shows the unknown_error text.
        /// </summary>
        async void SubmitCode()
        {
            ErrorMessage = string.Empty;
            InfoMessage = string.Empty;

            IsBusy = true;
            try
            {
                var userDetail = await _cacheDataService.GetUser();
                // An empty code is rejected before any device or network work happens.
                if (string.IsNullOrEmpty(LoginCode))
                {
                    ErrorMessage = TextProvider.GetValue("verification_code_required");
                    return;
                }

                var identityVerificationRequest = new IdentityValidationRequest()
                {
                    Code = LoginCode,
                    Identity = Identity,
                    UserId = userDetail.Id
                };

                var deviceid = await GetDeviceId()
                                    .ConfigureAwait(true);

                if (string.IsNullOrEmpty(deviceid))
                {
                    ErrorMessage = string.Format(TextProvider.GetValue("sign_in_failed"), "Get device id failed");
                    return;
                }

                identityVerificationRequest.DeviceUUID = deviceid;

                var tokenSource = new CancellationTokenSource();
                var requestResponse = await _restService.Post<Response<UserIdentity>>(SettingsProvider.SafeIdApi, identityVerificationRequest, "UserIdentities/Verify", tokenSource.Token, true)
                                                        .ConfigureAwait(true);

                // InvalidCode and InvalidDevice get dedicated messages; other non-zero codes are
                // mapped through ErrorCodeHelper, and null Data reports the transport Code.
                if (requestResponse.Data == null)
                {
                    ErrorMessage = string.Format(TextProvider.GetValue("add_identity_failed"), requestResponse.Code);
                    return;
                }
                else if (requestResponse.Data.ErrorCode != 0)
                {
                    if (requestResponse.Data.ErrorCode == ErrorCodes.InvalidCode)
                        ErrorMessage = TextProvider.GetValue("invalid_verification_code");
                    else if (requestResponse.Data.ErrorCode == ErrorCodes.InvalidDevice)
                        ErrorMessage = TextProvider.GetValue("invalid_device");
                    else
                        ErrorMessage = string.Format(TextProvider.GetValue("add_identity_failed"), ErrorCodeHelper.GetErrorMessage(requestResponse.Data.ErrorCode));
                }
                else
                {
                    // On success the panel closes and both address fields are cleared before the
                    // reload, so a later add starts empty.
                    IdentityAddDisplay = false;
                    Identity = string.Empty;
                    ConfirmIdentity = string.Empty;
                    await LoadRemoteData();
                }
            }
            catch (Exception ex)
            {
                LoggerService.Error(nameof(SubmitCode), ex);
                ErrorMessage = TextProvider.GetValue("unknown_error");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Deletes by putting the selected address in the request path. Failures appear as alerts
        /// rather than ErrorMessage, and the primary identity gets its own alert. On success the
        /// manage panel closes and the list reloads.
        /// </summary>
        async void DeleteIdentity()
        {
            IsBusy = true;
            try
            {
                var tokenSource = new CancellationTokenSource();
                var requestResponse = await _restService.Delete<Response<bool>>(SettingsProvider.SafeIdApi, $"UserIdentities/{SelectedIdentity.Identity}", tokenSource.Token, true)
                                                        .ConfigureAwait(true);

                if (requestResponse.Data == null)
                {
                    await PlatformService.DisplayAlert(TextProvider.GetValue("action_failed"), string.Format(TextProvider.GetValue("delete_identity_failed"), requestResponse.Code));
                }
                else if (requestResponse.Data.ErrorCode != 0)
                {
                    if (requestResponse.Data.ErrorCode == ErrorCodes.CannotDeletePrimaryIdentity)
                        await PlatformService.DisplayAlert(TextProvider.GetValue("action_failed"), TextProvider.GetValue("cannot_delete_primary_identity"));
                    else
                        await PlatformService.DisplayAlert(TextProvider.GetValue("action_failed"), string.Format(TextProvider.GetValue("delete_identity_failed"), ErrorCodeHelper.GetErrorMessage(requestResponse.Data.ErrorCode)));
                }
                else
                {
                    IsIdentityManageVisible = false;
                    await LoadRemoteData();
                }
            }
            catch (Exception ex)
            {
                LoggerService.Error(nameof(DeleteIdentity), ex);
                await PlatformService.DisplayAlert(TextProvider.GetValue("action_failed"), TextProvider.GetValue("unknown_error"));
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Returns before any request when the selected identity still needs verification; finally
        /// still clears IsBusy. The cached user is read before posting so a success can update it.
        /// </summary>
        async void SetAsPrimary()
        {
            ErrorMessage = string.Empty;
            InfoMessage = string.Empty;

            IsBusy = true;
            try
            {
                if (SelectedIdentity.NeedVerify)
                    return;
                var userAccount = await _cacheDataService.GetUser();

                var tokenSource = new CancellationTokenSource();
                // Sends no body: the address in the path and the command segment carry the whole
                // request.
                var requestResponse = await _restService.Post<Response<bool>>(SettingsProvider.SafeIdApi, null, $"UserIdentities/{SelectedIdentity.Identity}/MakePrimary", tokenSource.Token, true)
                                                        .ConfigureAwait(true);

                if (requestResponse.Data == null)
                {
                    await PlatformService.DisplayAlert(TextProvider.GetValue("action_failed"), string.Format(TextProvider.GetValue("identity_make_primary_failed"), requestResponse.Code));
                }
                else if (requestResponse.Data.ErrorCode != 0)
                {
                    await PlatformService.DisplayAlert(TextProvider.GetValue("action_failed"), string.Format(TextProvider.GetValue("identity_make_primary_failed"), ErrorCodeHelper.GetErrorMessage(requestResponse.Data.ErrorCode)));
                }
                else
                {
					// Edit the localstorage and save it
                    if (userAccount != null)
                    {
                        // Updates the cached account's primary address and writes it back under
                        // DbConstants.DnServerUserKey so local data matches the server without
                        // another fetch; if no user is cached, only the list reloads.
                        userAccount.PrimaryEmailAddress = SelectedIdentity.Identity;
                        await _cacheDataService.SaveKeyValue(DbConstants.DnServerUserKey, JsonConvert.SerializeObject(userAccount)).ConfigureAwait(true); 
                    }
                    IsIdentityManageVisible = false;
                    await LoadRemoteData();
                }
            }
            catch (Exception ex)
            {
                LoggerService.Error(nameof(SetAsPrimary), ex);
                await PlatformService.DisplayAlert(TextProvider.GetValue("action_failed"), TextProvider.GetValue("unknown_error"));
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Resolves the id in three tiers: the in-memory field, then the stored key, then a new
        /// Guid saved to the database. If that save fails, the field is reset to null so the next
        /// call tries again, ErrorMessage is set and null is returned. For example, a first run
        /// with an empty database creates and stores a Guid, and later calls return it from memory.
        /// </summary>
        async Task<string> GetDeviceId()
        {
            if (string.IsNullOrEmpty(_deviceIdentity))
            {
                var deviceId = await _localDatabaseService.GetKeyValueAsync(DbConstants.DeviceIdKey);
                if (string.IsNullOrEmpty(deviceId?.Value))
                {
                    _deviceIdentity = Guid.NewGuid().ToString();
                    if (!await _localDatabaseService.AddKeyValuePair(DbConstants.DeviceIdKey, _deviceIdentity))
                    {
                        _deviceIdentity = null;
                        ErrorMessage = TextProvider.GetValue("identity_save_failed");
                        return null;
                    }

                    return _deviceIdentity;
                }
                else
                {
                    _deviceIdentity = deviceId.Value;
                    return _deviceIdentity;
                }
            }

            return _deviceIdentity;
        }
    }
}
