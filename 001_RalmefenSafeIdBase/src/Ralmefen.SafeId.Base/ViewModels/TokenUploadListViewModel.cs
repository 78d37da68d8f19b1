/*
 * Shows tokens from local storage alongside a remote backup and lets the user sync, download, back
 * up, delete, rename or open each one. OnResume decides between a queued sync through
 * SyncTokensAsync and a plain LoadTokenAsync. LoadTokenAsync fills _tokens from the
 * cache-and-local store unless a remote load is forced. The service gets three callbacks:
 * PinVerify to ask for a PIN, SelectItem for row actions, and TokenLoaded to report a later
 * reload. Work that needs a PIN waits in the two token lists on PlatformService. PinVerify
 * re-enters OnResume after the PIN dialog closes, which replays that queued work or clears it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Ralmefen.SafeId.Base.Database;
using Ralmefen.SafeId.Base.Extensions;
using Ralmefen.SafeId.Base.Helpers;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.ItemViewModels;
using Ralmefen.SafeId.Base.Models;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.Utils;
using Ralmefen.SafeID.Common.Models;

namespace Ralmefen.SafeId.Base.ViewModels
{
    public class TokenUploadListViewModel : HomeNavBaseViewModel
    {
        private readonly ITokenSyncService _tokenSyncService;
        private readonly IEncryptionService _encryptionService;
        private readonly ICacheDataService _cacheDataService;
        /// <summary>
        /// The token the manage and edit panels act on; SelectItem sets it before every row action,
        /// and DeleteItem clears the field directly without the property's change notifications.
        /// </summary>
        private TokenSyncItemViewModel _selectedToken;
        private bool _tokenManageVisible;
        private bool _downloadVisible;
        private bool _uploadVisible;
        private bool _editVisible;
        /// <summary>
        /// Set only when the user confirms a sync through LoadFromRemoteCommand;
        /// CheckAndShowDeletedTokenDownloadMessage reads and resets it, so its dialog follows only
        /// a user-started sync.
        /// </summary>
        private bool _syncFromCommand;

        public TokenUploadListViewModel(ILoggerService loggerService, IPlatformService platformService, ITokenSyncService tokenSyncService, IEncryptionService encryptionService, ICacheDataService cacheDataService, PinVerifyViewModel pinVerifyViewModel) :
            base(loggerService, platformService, "TokenUploadListVM")
        {
            _tokenSyncService = tokenSyncService;
            _encryptionService = encryptionService;
            _cacheDataService = cacheDataService;
            PinVerifyViewModel = pinVerifyViewModel;

            // On confirmation, marks the sync as user-started and forces a remote load, skipping
            // the cache path in LoadTokenAsync.
            LoadFromRemoteCommand = new ActionCommand(() =>
            {
                PlatformService.DisplayYesNo(TextProvider.GetValue("sync_tokens"),
                    TextProvider.GetValue("sync_tokens_confirm_msg"), async (result) =>
                    {
                        if (!result)
                            return;

                        _syncFromCommand = true;
                        await LoadTokenAsync(true);
                    }, TextProvider.GetValue("yes"), TextProvider.GetValue("no"));
            });

            DeleteTokenCommand = new ActionCommand(DeleteItem);
            BackupTokenCommand = new ActionCommand(BackupItem);
            DownloadTokenCommand = new ActionCommand(DownloadItem);
            // Expects a string parameter; HandleEditAccount acts on "close" and "save" and ignores
            // anything else.
            EditAccountCommand = new ActionParamCommand((param) => HandleEditAccount(param));
            // Clearing the selection also makes the three Edit properties read null.
            CloseTokenManageCommand = new ActionCommand(() =>
            {
                TokenManageVisible = false;
                SelectedToken = null;
            });
        }

        /// <summary>
        /// Replaced as a whole on each successful load; bindings see changes only when
        /// OnPropertyChanged(nameof(Tokens)) is raised.
        /// </summary>
        private List<TokenSyncItemViewModel> _tokens = new List<TokenSyncItemViewModel>();

        public bool TokenManageVisible
        {
            get => _tokenManageVisible;
            set
            {
                _tokenManageVisible = value;
                OnPropertyChanged(nameof(TokenManageVisible));
            }
        }

        public bool DownloadVisible
        {
            get => _downloadVisible;
            set
            {
                _downloadVisible = value;
                OnPropertyChanged(nameof(DownloadVisible));
            }
        }

        public bool UploadVisible
        {
            get => _uploadVisible;
            set
            {
                _uploadVisible = value;
                OnPropertyChanged(nameof(UploadVisible));
            }
        }

        /// <summary>
        /// The Edit properties read through the selected token, so a new selection raises their
        /// change notifications as well.
        /// </summary>
        public TokenSyncItemViewModel SelectedToken
        {
            get => _selectedToken;
            set
            {
                _selectedToken = value;
                
                OnPropertyChanged(nameof(SelectedToken));
                OnPropertyChanged(nameof(EditTokenAccountName));
                OnPropertyChanged(nameof(EditTokenOrganisationName));
                OnPropertyChanged(nameof(EditTokenIssuer));
            }
        }

        /// <summary>
        /// Writes go straight into the selected token's model without notification; they are
        /// persisted only when "save" runs UpdateItem.
        /// </summary>
        public string EditTokenAccountName
        {
            get => _selectedToken?.TokenModel?.AccountName;
            set
            {
                if (_selectedToken?.TokenModel != null)
                {
                    _selectedToken.TokenModel.AccountName = value;
                }
            }
        }

        public string EditTokenOrganisationName
        {
            get => _selectedToken?.TokenModel?.OrganisationName;
            set
            {
                if (_selectedToken?.TokenModel != null)
                {
                    _selectedToken.TokenModel.OrganisationName = value;
                }
            }
        }

        public string EditTokenIssuer
        {
            get => _selectedToken?.TokenModel?.Issuer;
            set
            {
                if (_selectedToken?.TokenModel != null)
                {
                    _selectedToken.TokenModel.Issuer = value;
                }
            }
        }

        public bool EditVisible
        {
            get => _editVisible;
            set
            {
                _editVisible = value;
                OnPropertyChanged(nameof(EditVisible));
            }
        }

        /// <summary>
        /// Plain auto-property; each setter of it in this class raises OnPropertyChanged by hand.
        /// </summary>
        public string LastSyncTime { get; set; }

        /// <summary>
        /// Called without a null check in LoadTokenAsync, so it must be assigned before any load;
        /// receives false when no user is cached and true once the backup key check passes.
        /// </summary>
        public Action<bool> AddToolbarItemsCallback { get; set; }

        public ICommand EditAccountCommand { get; set; }

        public ICommand LoadFromRemoteCommand { get; private set; }

        public ICommand CloseTokenManageCommand { get; private set; }

        public ICommand DeleteTokenCommand { get; private set; }

        public ICommand BackupTokenCommand { get; private set; }

        public ICommand DownloadTokenCommand { get; private set; }

        public PinVerifyViewModel PinVerifyViewModel { get; set; }

        public Action PinUnlockViewShowCallback { get; set; }

        public List<TokenSyncItemViewModel> TokensList => _tokens;

        /// <summary>
        /// Builds a new copy of _tokens on every read, unlike TokensList, which returns the live
        /// list.
        /// </summary>
        public ObservableCollection<TokenSyncItemViewModel> Tokens => new ObservableCollection<TokenSyncItemViewModel>(_tokens);

        /// <summary>
        /// The remote queue counts as pending only when a user is cached, while the local queue
        /// counts on its own. For example, a PIN entered after DownloadItem queued a token lands
        /// here with a remote list set and takes the sync branch.
        /// </summary>
        public async void OnResume(bool force = false)
        {
            await PinVerifyViewModel.Setup();

            if ((await _cacheDataService.GetUser() != null &&
                 PlatformService.RemoteTokenListWaitingForPinUpdate != null) ||
                PlatformService.LocalTokenListWaitingForPin != null)
            {
                // Both queues are made non-null before the sync, so an unset one is passed on as
                // an empty list.
                if (PlatformService.RemoteTokenListWaitingForPinUpdate == null)
                    PlatformService.RemoteTokenListWaitingForPinUpdate = new List<TokenSyncModel>();

                if (PlatformService.LocalTokenListWaitingForPin == null)
                    PlatformService.LocalTokenListWaitingForPin = new List<TokenSyncModel>();

                try
                {
                    IsBusy = true;
                    // When SyncTokensAsync reports true, the list is reloaded by the default path,
                    // which tries the cache before the remote.
                    if (await _tokenSyncService
                        .SyncTokensAsync(PinVerify, SelectItem, (reloadResult, syncTime, okForNetworkCall) =>
                        {
                            TokenLoaded(reloadResult, syncTime, okForNetworkCall);
                        }).ConfigureAwait(true))
                    {
                        await LoadTokenAsync().ConfigureAwait(true);
                    }
                }
                catch (Exception e)
                {
                    LoggerService.Error("Sync token failed", e);
                }
                finally
                {
                    IsBusy = false;
                }
            }
            else
            {
                // force maps to loadFromRemote, so OnResume(true) skips the cache.
                await LoadTokenAsync(force);
            }
        }

        /// <summary>
        /// Returns false only when the server backup key check fails; every other path, including a
        /// caught exception, returns true. The finally clears IsBusy on the early returns as well.
        /// </summary>
        private async Task<bool> LoadTokenAsync(bool loadFromRemote = false)
        {
            try
            {
                IsBusy = true;
                if (await _cacheDataService.GetUser() == null)
                {
                    // With no cached user, only a local user is fetched and the toolbar is told to
                    // hide its items; the list is left as it was.
                    await _tokenSyncService.GetLocalUser(true);
                    AddToolbarItemsCallback(false);
                    return true;
                }

                // On failure, returns before touching the toolbar or _tokens, so the previous list
                // stays shown.
                if (!await _tokenSyncService.CheckServerBackupKey().ConfigureAwait(true))
                {
                    return false;
                }

                AddToolbarItemsCallback(true);
                if (!loadFromRemote)
                {
                    var (localTokenList, syncTime) = await _tokenSyncService.LoadTokensFromCacheAndLocal((m, state) =>
                    {
                        SelectItem(m, state);
                    }).ConfigureAwait(true);

                    // A null cache result falls through to the remote load even when
                    // loadFromRemote is false.
                    if (localTokenList != null)
                    {
                        _tokens = localTokenList;
                        LastSyncTime = syncTime;
                        OnPropertyChanged(nameof(Tokens));
                        OnPropertyChanged(nameof(LastSyncTime));
                        return true;
                    }
                }

                // The callbacks let the service ask for a PIN, wire row actions to SelectItem, and
                // report a later reload through TokenLoaded.
                var remoteTokenList = await _tokenSyncService.LoadTokens(PinVerify, SelectItem, TokenLoaded).ConfigureAwait(true);
                if (remoteTokenList != null)
                {
                    _tokens = remoteTokenList;
                    // The remote path stamps the sync time from the local clock, while the cache
                    // path uses the string the service returns.
                    LastSyncTime = StringHelper.GetFormattedSyncTime(DateTimeOffset.Now);
                    OnPropertyChanged(nameof(LastSyncTime));
                }
                else
                {
                    // A null remote result empties the list instead of keeping stale rows.
                    _tokens?.Clear();
                }

                // The deleted-token message check runs here only on the remote path, before the
                // list change is announced.
                await CheckAndShowDeletedTokenDownloadMessage();
                OnPropertyChanged(nameof(Tokens));

            }
            catch (Exception e)
            {
                LoggerService.Error("SyncTokensLoad", e);
            }
            finally
            {
                IsBusy = false;
            }

            return true;
        }

        /// <summary>
        /// Async void callback used by the sync service, so exceptions here are not caught by any
        /// caller in this class.
        /// </summary>
        private async void TokenLoaded(List<TokenSyncItemViewModel> reloadResult, string syncTime, bool okForNetworkCall)
        {
            //user closed pin dialog manually without entering pin,probably only when app was launched
            //clear pin dialog state that we saved, if they not tap on sync button it must have reloaded from the local db
            //or else the can again tap on sync button to get latest from the remote
            if (!okForNetworkCall)
            {
                PlatformService.RemoteTokenListWaitingForPinUpdate = null;
                PlatformService.LocalTokenListWaitingForPin = null;
            }

            // Runs before the list update so the user-started flag is checked in the same pass
            // that delivered the result.
            await CheckAndShowDeletedTokenDownloadMessage(); 

            PlatformService.BeginInvokeOnMainThread(async () =>
            {
                // A null result means no list was delivered, so the list is reloaded, trying the
                // cache first.
                if (reloadResult == null)
                {
                    await LoadTokenAsync();
                    return;
                }
                _tokens = reloadResult;
                LastSyncTime = syncTime;
                OnPropertyChanged(nameof(Tokens));
                OnPropertyChanged(nameof(LastSyncTime));
            });
        }

        /// <summary>
        /// Shows a dialog only when three things hold: the cache still allows it, the load was
        /// user-started, and the platform flag is set. Both flags are reset whenever the cache
        /// allows the message. So an automatic load that finds DeletedTokensManualDownloadRequired
        /// true clears it silently.
        /// </summary>
        private async Task CheckAndShowDeletedTokenDownloadMessage()
        {
            if (await _cacheDataService.ShowDeleteTokenManualDownloadMessage())
            {
                var showDeleteMessage = false;
                if (_syncFromCommand && PlatformService.DeletedTokensManualDownloadRequired)
                {
                    showDeleteMessage = true;
                }

                PlatformService.DeletedTokensManualDownloadRequired = false;
                _syncFromCommand = false;

                if (showDeleteMessage)
                {
                    PlatformService.DisplayYesNoOnUI(TextProvider.GetValue("deleted_token_manual_down_dialog_title"),
                        TextProvider.GetValue("deleted_token_manual_down_dialog_msg"), async nevershow =>
                        {
                            // A true answer stores NOT_SHOW under ShowDeletedTokenManualDownload,
                            // after which the cache check above stops the dialog.
                            if (nevershow)
                            {
                                await _cacheDataService.SaveKeyValue(DbConstants.ShowDeletedTokenManualDownload, "NOT_SHOW", false);
                            }
                        }, TextProvider.GetValue("dont_show_again"), TextProvider.GetValue("ok"));
                }
            }
        }

        private void HandleEditAccount(object param)
        {
            if (param is string strParam)
            {
                switch (strParam)
                {
                    case "close":
                        EditVisible = false;
                        break;

                    // Saves the selected token's model, which already holds the values typed
                    // through the Edit properties.
                    case "save":
                        UpdateItem(SelectedToken.TokenModel);
                        break;
                }
            }
        }

        /// <summary>
        /// Marks the token as pending sync and stamps LastNameDataUpdatedTime with UTC ticks.
        /// EditTokenNameData then persists it. On success a remote load is forced and the edit
        /// panel closes on the main thread. On failure the panel stays open with ErrorMessage set.
        /// </summary>
        private async void UpdateItem(TokenModel obj)
        {
            IsBusy = true;
            try
            {
                obj.WaitingForSync = true;
                obj.LastNameDataUpdatedTime = DateTimeOffset.UtcNow.Ticks;
                if (await _cacheDataService.EditTokenNameData(obj).ConfigureAwait(true))
                {
                    await LoadTokenAsync(true);
                    PlatformService.BeginInvokeOnMainThread(() => { EditVisible = false; });
                }
                else
                {
                    ErrorMessage = TextProvider.GetValue("token_update_failed");
                }
            }
            catch (Exception e)
            {
                LoggerService.Error("UpdateItem", e);
                ErrorMessage = TextProvider.GetValue("token_update_failed");
            }
            finally
            {
                // Cleared on the main thread, after LoadTokenAsync has already cleared it in its
                // own finally on success.
                PlatformService.BeginInvokeOnMainThread(() => { IsBusy = false; });
            }
        }

        /// <summary>
        /// Shows the optional unlock view, then the PIN dialog, both on the main thread. Either way
        /// OnResume runs afterwards. After a PIN is entered the queues survive and OnResume takes
        /// the sync branch; a cancel empties them first, so OnResume falls back to a plain load.
        /// </summary>
        private void PinVerify()
        {
            if (PinUnlockViewShowCallback != null)
            {
                PlatformService.BeginInvokeOnMainThread(() =>
                {
                    PinUnlockViewShowCallback();
                });
            }

            PlatformService.BeginInvokeOnMainThread(() =>
            {
                PinVerifyViewModel.DisplayAndVerifyPin(true, false, null, (model, cancel) =>
                {
                    if (cancel)
                    {
                        //user cancel it , remove from state
                        PlatformService.RemoteTokenListWaitingForPinUpdate = null;
                        PlatformService.LocalTokenListWaitingForPin = null;
                    }

                    PlatformService.BeginInvokeOnMainThread(() =>
                    {
                        OnResume();
                    });
                });
            });
        }

        /// <summary>
        /// Selects the row first, so DownloadItem, BackupItem and DeleteItem act on it; unknown
        /// strings only change the selection.
        /// </summary>
        private async void SelectItem(TokenSyncItemViewModel obj, object param)
        {
            SelectedToken = obj;
            if (param is string method)
            {
                switch (method)
                {
                    case "download":
                        DownloadItem();
                        break;
                    case "upload":
                        BackupItem();
                        break;
                    case "delete":
                        DeleteItem();
                        break;
                    case "edit":
                        // Replaces the row's model with the stored copy looked up by id; a null
                        // lookup leaves the edit panel closed.
                        var tokenModel = _cacheDataService.GetTokenById(obj.TokenModel.Id);
                        if (tokenModel != null)
                        {
                            EditVisible = true;
                            SelectedToken.TokenModel = tokenModel;
                            // The model was swapped without going through SelectedToken's setter,
                            // so the Edit properties are announced here by hand.
                            OnPropertyChanged(nameof(EditTokenAccountName));
                            OnPropertyChanged(nameof(EditTokenOrganisationName));
                            OnPropertyChanged(nameof(EditTokenIssuer));
                        }
                        break;

                    case "view":
                        var selectedToken = SelectedToken?.TokenModel;
                        if (selectedToken != null)
                        {
                            // Opens the view page with the stored model for this id; nothing
                            // happens when no stored copy exists.
                            var storedToken = _cacheDataService.GetTokenById(obj.TokenModel.Id);
                            if (storedToken != null)
                            {
                                SelectedToken.TokenModel = storedToken;
                                await PlatformService.NavigateToAsync(typeof(ViewTokenViewModel), SelectedToken.TokenModel);
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Asks for confirmation, then deletes remotely and in the cache with
        /// DeleteTokenAndUpdateCache(model, true).
        /// </summary>
        private void DeleteItem()
        {
            if (SelectedToken == null)
                return;

            PlatformService.DisplayYesNo(TextProvider.GetValue("device_token"),
                TextProvider.GetValue("token_remote_delete_msg"), async (result) =>
                {
                    if (!result)
                        return;

                    IsBusy = true;
                    try
                    {
                        var res = await _tokenSyncService.DeleteTokenAndUpdateCache(_selectedToken.TokenModel, true).ConfigureAwait(true);
                        if (!res)
                        {
                            // IsBusy is cleared before the alert is awaited, so the busy state
                            // does not stay on while the dialog is open; the selection and panel
                            // are kept.
                            IsBusy = false;
                            await PlatformService.DisplayAlert(TextProvider.GetValue("error"),
                                string.Format(TextProvider.GetValue("token_remote_delete_failed"), "Error"));
                            return;
                        }

                        // Reloads by the default path, cache first, before the selected item is
                        // taken out of _tokens and the panel closes.
                        await LoadTokenAsync();

                    }
                    catch (Exception e)
                    {
                        LoggerService.Error("DeleteItem", e);
                        IsBusy = false;
                        await PlatformService.DisplayAlert(TextProvider.GetValue("error"),
                            string.Format(TextProvider.GetValue("token_remote_delete_failed"), "EXCEPTION"));
                        return;
                    }
                    _tokens.Remove(_selectedToken);
                    OnPropertyChanged(nameof(Tokens));
                    TokenManageVisible = false;
                    _selectedToken = null;
                    IsBusy = false;
                }, "Yes", "No");
        }

        /// <summary>
        /// Needs a cached user and a selected token. A locked token is decrypted in place on its
        /// model before backup.
        /// </summary>
        private async void BackupItem()
        {
            var user = await _cacheDataService.GetUser();
            if (user == null)
                return;

            if (SelectedToken == null)
                return;

            if (!_selectedToken.TokenModel.Decrypted)
            {
                // Tokens with UnlockMode.None use plain DecryptString; other modes decrypt only
                // when GetKey2 returns a non-empty value, passing true. An empty Hostsecret skips
                // its decryption and sets ServerOTPVerified instead.
                if (_selectedToken.TokenModel.TkAuth == UnlockMode.None)
                {
                    if (!string.IsNullOrEmpty(_selectedToken.TokenModel.Hostsecret))
                        _selectedToken.TokenModel.Hostsecret = _encryptionService.DecryptString(_selectedToken.TokenModel.Hostsecret);
                    else _selectedToken.TokenModel.ServerOTPVerified = true;

                    _selectedToken.TokenModel.Secret = _encryptionService.DecryptString(_selectedToken.TokenModel.Secret);

                    _selectedToken.TokenModel.Decrypted = true;
                }
                else
                {
                    if (!string.IsNullOrEmpty(_encryptionService.GetKey2()))
                    {
                        if (!string.IsNullOrEmpty(_selectedToken.TokenModel.Hostsecret))
                            _selectedToken.TokenModel.Hostsecret = _encryptionService.DecryptString(_selectedToken.TokenModel.Hostsecret, true);
                        else _selectedToken.TokenModel.ServerOTPVerified = true;

                        _selectedToken.TokenModel.Secret =
                            _encryptionService.DecryptString(_selectedToken.TokenModel.Secret, true);

                        _selectedToken.TokenModel.Decrypted = true;
                    }
                }
            }

            // Still locked means another mode was set and no second key was available, so the user
            // is offered PinVerify and the panel closes without a backup.
            if (!_selectedToken.TokenModel.Decrypted)
            {
                PlatformService.DisplayYesNo(TextProvider.GetValue("unlock_need"),
                    TextProvider.GetValue("unlock_need_to_backup_data"),
                    (result) =>
                    {
                        if (result)
                        {
                            PinVerify();
                        }
                    }, "Yes", "No");
                TokenManageVisible = false;
                return;
            }

            try
            {
                // A false result shows backup_failed and skips the reload; success reloads the
                // list, cache first. The finally closes the manage panel on every path past this
                // point.
                var resp = await _tokenSyncService.BackupTokenAndUpdateLocal(_selectedToken.TokenModel).ConfigureAwait(true);
                if (!resp)
                {
                    await PlatformService.DisplayAlert(TextProvider.GetValue("error"),
                        TextProvider.GetValue("backup_failed"));
                    return;
                }
                await LoadTokenAsync(false);

            }
            catch (Exception e)
            {
                LoggerService.Error("DeleteItem", e);
                await PlatformService.DisplayAlert(TextProvider.GetValue("error"),
                    string.Format(TextProvider.GetValue("token_backup_failed_msg"), "EXCEPTION"));
                return;
            }
            finally
            {
                TokenManageVisible = false;
            }
        }

        /// <summary>
        /// Queues one token for download or re-upload on PlatformService and hands the queue to the
        /// sync service.
        /// </summary>
        private async void DownloadItem()
        {
            if (SelectedToken == null)
                return;

            //this should always be from not synced in local to downloaded from remote and stored in same account
            //or it should be deleted in local account and remote we should downloaded
            if (SelectedToken.InLocal && SelectedToken.Synced && !SelectedToken.DeletedInLocal)
                return;

            // Replaces any queue already waiting. Keeping it on PlatformService lets OnResume
            // replay it after a PIN prompt.
            PlatformService.RemoteTokenListWaitingForPinUpdate = new List<TokenSyncModel>()
            {
                new TokenSyncModel()
                {
                    // InLocal picks the mode. For example, InLocal true with Synced false gives
                    // IsUpdate true and UploadFromAnotherAccount, while a token missing locally
                    // gives DownloadFromAnotherAccount.
                    IsUpdate = SelectedToken.InLocal,
                    GetMode = SelectedToken.InLocal ? TokenGetMode.UploadFromAnotherAccount: TokenGetMode.DownloadFromAnotherAccount,
                    Token = SelectedToken.TokenModel,
                    DeletedToken = SelectedToken.DeletedInLocal
                }
            };

            try
            {
                // Uses the same callbacks as LoadTokenAsync, so a PIN request or reload comes back
                // through PinVerify and TokenLoaded.
                await _tokenSyncService.DownloadTokensIntheQueue(PinVerify, SelectItem, TokenLoaded).ConfigureAwait(true);
            }
            catch (Exception e)
            {
                LoggerService.Error("DeleteItem", e);
                await PlatformService.DisplayAlert(TextProvider.GetValue("error"),
                    string.Format(TextProvider.GetValue("token_download_failed_msg"), "EXCEPTION"));
                return;
            }
            finally
            {
                TokenManageVisible = false;
            }
        }
    }
}
