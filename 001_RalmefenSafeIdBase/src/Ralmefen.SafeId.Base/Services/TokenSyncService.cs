/*
 * Keeps this device's authenticator tokens in step with the server copy held for the user's
 * device. LoadTokens fetches the remote list and compares each remote token's three update
 * timestamps with the local copy. It writes a cached summary list, leaves upload and download
 * queues on the platform service, and calls SyncTokensAsync. SyncTokensAsync decrypts and uploads
 * the local queue, then runs DownloadTokensIntheQueue directly or after asking the user; that
 * method fetches each queued token, may send the user to settings for PIN or biometric set-up
 * under a merged policy, then re-encrypts and stores the tokens. The queues,
 * RemoteDownloadAccepted and the active policy all live on the platform service, so a flow stopped
 * by a PIN prompt or settings page resumes when SyncTokensAsync or DownloadTokensIntheQueue is
 * called again.
 */
namespace Ralmefen.SafeId.Base.Services
{
    using ItemViewModels;
    using Models;
    using Newtonsoft.Json;
    using Ralmefen.SafeID.Common.Models;
    using ViewModels;
    using Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Ralmefen.SafeId.Base.Helpers;
    using Ralmefen.SafeId.Base.Database;

    /// <summary>
    /// Token synchronize service.
    /// </summary>
    public class TokenSyncService : ITokenSyncService
    {
        /// <summary>
        /// Every server call in this class passes the token of a fresh CancellationTokenSource
        /// created just before the call.
        /// </summary>
        private readonly IRestService _restService;
        /// <summary>
        /// Used directly only for the stored cloud encryption key, the active policy record and the
        /// push notification record; all other persisted values go through _cacheDataService.
        /// </summary>
        private readonly ILocalDatabaseService _localDatabaseService;
        /// <summary>
        /// Holds the state shared across calls (the two waiting queues, RemoteDownloadAccepted,
        /// ActivePolicy, DeletedTokensManualDownloadRequired) and performs every prompt, alert and
        /// navigation.
        /// </summary>
        private readonly IPlatformService _platformService;
        /// <summary>
        /// Supplies the server backup key and the first and second keys, and encrypts or decrypts
        /// token secrets with or without the PIN flag.
        /// </summary>
        private readonly IEncryptionService _encryptionService;
        private readonly ILocalAuthenticateService _localAuthenticateService;
        /// <summary>
        /// Used only to fill in the device description when the push id is sent.
        /// </summary>
        private readonly IDeviceService _deviceService;
        /// <summary>
        /// Source of the user account, the local token list and the cached remote token list
        /// (DnRemoteTokensListKey).
        /// </summary>
        private readonly ICacheDataService _cacheDataService;

        /// <summary>
        /// Initializes a new instance of the <see cref="TokenSyncService"/> class.
        /// </summary>
        public TokenSyncService(IRestService restService, ILocalDatabaseService localDatabaseService, IPlatformService platformService, IEncryptionService encryptionService, IDeviceService deviceService, ICacheDataService cacheDataService, ILocalAuthenticateService localAuthenticateService)
        {
            // Arguments are stored exactly as passed, in a different order from the parameter
            // list, with no checks.
            _restService = restService;
            _localDatabaseService = localDatabaseService;
            _platformService = platformService;
            _encryptionService = encryptionService;
            _localAuthenticateService = localAuthenticateService;
            _deviceService = deviceService;
            _cacheDataService = cacheDataService;
        }

        /// <summary>
        /// Gets the local user.
        /// </summary>
        /// <returns>The local user.</returns>
        /// <param name="askForCloud">If set to <c>true</c> ask for cloud.</param>
        public async Task<Account> GetLocalUser(bool askForCloud)
        {
            // The account comes only from the cache; this method never asks the server for it.
            Account localUser = await _cacheDataService.GetUser();
            // Every path except a found account returns null; the prompts below are side effects
            // and the caller must try again after registration.
            if (localUser == null)
            {
                // Callers that pass false (deletes, backups, push update) get a null with no
                // prompt or navigation.
                if (!askForCloud)
                {
                    return null;
                }

                // If the user has not skipped online registration before, go straight to
                // registration; after a skip, ask first.
                bool onlineAccountSkip = await this._cacheDataService.GetOnlineAccountSkip();
                if (!onlineAccountSkip)
                {
                    _platformService.NavigateToOnUI(
                        typeof(RegisterOnlineAccountViewModel),
                        null,
                        force: false,
                        nostack: false);
                }
                else
                {
                    // The answer arrives later through the callback, after this method has already
                    // returned null.
                    this._platformService.DisplayYesNoOnUI(
                        TextProvider.GetValue("online_account_need_title"),
                        TextProvider.GetValue("online_account_need_message"),
                        result =>
                        {
                            if (result)
                            {
                                _platformService.NavigateToOnUI(
                                    typeof(RegisterOnlineAccountViewModel),
                                    null,
                                    force: false,
                                    nostack: false);
                            }
                        },
                        "Yes",
                        "No");
                }

                return null;
            }

            return localUser;
        }

        /// <summary>
        /// Checks the server backup key.
        /// </summary>
        /// <returns><c>true</c>, if server backup key is ok , <c>false</c> otherwise.</returns>
        public async Task<bool> CheckServerBackupKey()
        {
            // Fast path: a key already held by the encryption service needs no account or database
            // access.
            if (_encryptionService.IsServerBackupKeySetup())
            {
                return true;
            }

            // Passing true means a missing account sends the user towards online registration
            // before this returns false.
            Account localUser = await GetLocalUser(true);
            if (localUser == null)
            {
                return false;
            }

            // The locally stored copy under CloudEncryptionKey is only tried when the account
            // carries a BackupKeyHash.
            if (!string.IsNullOrEmpty(localUser.BackupKeyHash))
            {
                KeyValue key = await _localDatabaseService.GetKeyValueAsync(DbConstants.CloudEncryptionKey).ConfigureAwait(true);

                if (!string.IsNullOrEmpty(key?.Value))
                {
                    // The stored copy is itself encrypted; false is the same second argument used
                    // for tokens that unlock without a PIN.
                    string decryptedValue = _encryptionService.DecryptString(key.Value, false);
                    if (!string.IsNullOrEmpty(decryptedValue))
                    {
                        // Handing the decrypted key to the encryption service makes later calls
                        // take the fast path above.
                        _encryptionService.SetServerBackupKey(decryptedValue);
                        return true;
                    }
                }
            }

            // Reached when there is no hash, no stored copy, or decryption gives an empty string;
            // the user has to enter the key on CloudBackupKeyViewModel, and false tells callers to
            // stop.
            _platformService.NavigateToOnUI(
                        typeof(CloudBackupKeyViewModel),
                        null,
                        force: false,
                        nostack: false);
            return false;
        }

        /// <summary>
        /// Loads the tokens.
        /// </summary>
        /// <returns>The tokens.</returns>
        /// <param name="pinVerifyCallback">Pin verify callback.</param>
        /// <param name="selectItemCallback">Select item callback.</param>
        /// <param name="tokenReloadCallback">Token reload callback.</param>
        /// <param name="isTokenHome"> Is token home tokens request.</param>
        public async Task<List<TokenSyncItemViewModel>> LoadTokens(
            Action pinVerifyCallback,
            Action<TokenSyncItemViewModel, object> selectItemCallback,
            Action<List<TokenSyncItemViewModel>, string, bool> tokenReloadCallback,
            bool isTokenHome)
        {
            // Both flags are reset first so an early return does not leave either one set from an
            // earlier run.
            _cacheDataService.SetIsPendingTimelySync(false);
            _platformService.DeletedTokensManualDownloadRequired = false;
            // Reads the cached account only; unlike GetLocalUser(true), a missing account here
            // never prompts for registration.
            Account userAccount = await _cacheDataService.GetUser();
            if (userAccount == null)
            {
                if (isTokenHome)
                {
                    // The home screen is told the reload ended without success (third argument
                    // false) and with no list.
                    tokenReloadCallback?.Invoke(null, null, false);
                }

                return null;
            }

            // May navigate to registration or the backup key screen; null then means nothing was
            // loaded.
            if (!await this.CheckServerBackupKey())
            {
                return null;
            }

            CancellationTokenSource cts = new CancellationTokenSource();
            // Asks the server for every token it holds for this device id; the answer carries the
            // token list and the server's backup key revision.
            ApiResponse<TokenListResponse> remoteTokensResult = await _restService.Get<TokenListResponse>(
                SettingsProvider.SafeIdApi,
                $"Tokens/Devices/{userAccount.DeviceId}",
                cts.Token,
                true);

            // A null response or null data is a failure; the response code separates an
            // unrecognised device from any other failure.
            if (remoteTokensResult?.Data == null)
            {
                if (remoteTokensResult?.Code == Constants.Unauthorize)
                {
                    this._platformService.DisplayAlertOnUI(
                        TextProvider.GetValue("warning"),
                        TextProvider.GetValue("device_not_recognize"));

                    // For an unrecognised device the remote data is cleaned and null is saved
                    // under the server user key and the remote token list key before returning.
                    await this._cacheDataService.CleanRemoteDataOnUnauthorize();
                    await this._cacheDataService.SaveKeyValue(DbConstants.DnServerUserKey, null, true);
                    await this._cacheDataService.SaveKeyValue(DbConstants.DnRemoteTokensListKey, null, true);
                    if (isTokenHome)
                    {
                        tokenReloadCallback?.Invoke(null, null, false);
                    }

                    return null;
                }

                // Any other failure only shows a warning; cached data is left as it was.
                this._platformService.DisplayAlertOnUI(
                        TextProvider.GetValue("warning"),
                        TextProvider.GetValue("cannot_get_data_from_server"));

                if (isTokenHome)
                {
                    tokenReloadCallback?.Invoke(null, null, false);
                }

                return null;
            }

            // A backup key revision different from the server's stops the sync: the cached remote
            // list is emptied, every local token is prepared for sync, the pending flag is set and
            // the user is sent to enter the backup key.
            if (userAccount.BackupKeyRevision != remoteTokensResult.Data.BackupKeyRevision)
            {
                await this._cacheDataService.SaveKeyValue(DbConstants.DnRemoteTokensListKey, null, true);
                await this._cacheDataService.PrepareAllTokensForSync();
                _cacheDataService.SetIsPendingTimelySync(true);

                // Reset so the platform service no longer treats the online login check for home
                // as done.
                this._platformService.OnlineLoginCheckForHomeDone = false;

                _platformService.NavigateToOnUI(
                    typeof(CloudBackupKeyViewModel),
                    null,
                    force: false,
                    nostack: false);

                return null;
            }

            // Local tokens (argument true) are matched to remote ones by Id in the loop below.
            List<TokenModel> localTokenList = await _cacheDataService.GetTokenList(true).ConfigureAwait(false);

            // Download work: updates whose server parts are newer, and new tokens that are
            // downloadable.
            List<TokenSyncModel> tokensToDownload = new List<TokenSyncModel>();
            // View models for every remote token not deleted by the server, followed later by
            // local-only tokens.
            List<TokenSyncItemViewModel> uiList = new List<TokenSyncItemViewModel>();
            int downloadError = 0;

            // A null server list becomes empty so both loops below can iterate and search it.
            if (remoteTokensResult.Data.TokenList == null)
            {
                remoteTokensResult.Data.TokenList = new List<Token>();
            }

            // Set when any remote token matches a local token marked deleted; copied to
            // DeletedTokensManualDownloadRequired after the local pass.
            bool deletedTokenManualDownload = false;

            // add all remote.
            foreach (Token token in remoteTokensResult.Data.TokenList)
            {
                // Tokens the server marks for deletion are removed locally and get no row and no
                // sync work.
                if (token.ToBeDeleted)
                {
                    await this._cacheDataService.DeleteToken(token.Id, false, true, true);
                    continue;
                }

                TokenSyncModel syncModel = new TokenSyncModel();
                // SingleOrDefault throws if the local list holds two tokens with the same Id.
                TokenModel localToken =
                    localTokenList.SingleOrDefault(i => i.Id == token.Id);
                TokenGetMode getMode;
                if (localToken != null)
                {
                    // add to Ui.
                    uiList.Add(new TokenSyncItemViewModel(localToken, selectItemCallback)
                    {
                        InLocal = !localToken.IsDeleted,
                        DeletedInLocal = localToken.IsDeleted,
                        InCloud = true,
                        BackupAllowed = true,
                        Downloadable = token.Downloadable,
                        MultiDeviceAllowed = token.MultipleDeviceAllow,
                        Id = token.Id,
                        IsBusinessAccount = !string.IsNullOrEmpty(localToken.OrganisationId)
                    });

                    // do not update
                    if (localToken.IsDeleted)
                    {
                        // A token deleted here but still in the cloud keeps its row, marked
                        // DeletedInLocal, and is never queued for automatic download.
                        deletedTokenManualDownload = true;
                        continue;
                    }

                    // The local model is queued for now; DownloadTokensIntheQueue replaces it with
                    // the server copy once fetched.
                    syncModel.Token = localToken;
                    syncModel.IsUpdate = true;

                    // mode records which parts are newer on the server by summing name 1, general
                    // 2 and runtime 5, so each combination gives its own value: name and runtime
                    // newer gives 1 + 5 = 6, general alone gives 2, all three gives 8.
                    int mode = 0;

                    // Local times are held as ticks and the server's as a date value, hence
                    // .Ticks; only a strictly newer server time counts as a change.
                    if (localToken.LastNameDataUpdatedTime < token.LastNameDataUpdatedTime.Ticks)
                    {
                        syncModel.NameDataChanged = true;
                        mode = 1;
                    }

                    if (localToken.LastGeneralDataUpdatedTime < token.LastGeneralDataUpdatedTime.Ticks)
                    {
                        syncModel.GeneralDataChanged = true;
                        mode += 2;
                    }

                    if (localToken.LastRuntimeDataUpdatedTime < token.LastRuntimeDataUpdatedTime.Ticks)
                    {
                        syncModel.RuntimeDataChanged = true;
                        mode += 5;
                    }

                    // Nothing newer on the server: the row is marked synced and nothing is queued
                    // for this token.
                    if (mode == 0)
                    {
                        uiList.Last().Synced = true;
                        continue;
                    }

                    // The sum is cast straight to TokenGetMode, stored on the row, and later sent
                    // as the getMode query value when downloading.
                    getMode = (TokenGetMode)mode;
                    uiList.Last().GetMode = getMode;
                }
                else
                {
                    // A token missing locally is fetched with every part.
                    getMode = TokenGetMode.All;

                    // Minimal model with only Id and name; the view model below gets its own
                    // separate instance built the same way.
                    syncModel.Token = new TokenModel { Id = token.Id, AccountName = token.TokenName };
                    TokenSyncItemViewModel vm = new TokenSyncItemViewModel(
                        new TokenModel { Id = token.Id, AccountName = token.TokenName }, selectItemCallback)
                    {
                        InLocal = false,
                        InCloud = true,
                        BackupAllowed = true,
                        Downloadable = token.Downloadable,
                        MultiDeviceAllowed = token.MultipleDeviceAllow,
                        Id = token.Id,
                        GetMode = getMode,
                        IsBusinessAccount = token.IsBusinessAccount
                    };

                    uiList.Add(vm);

                    // just add to ui list.
                    if (!token.Downloadable)
                    {
                        // Tokens the server does not allow to be downloaded only get a row;
                        // nothing is queued.
                        continue;
                    }
                }

                // Only updates with newer server parts and downloadable new tokens reach this
                // point.
                syncModel.GetMode = getMode;
                tokensToDownload.Add(syncModel);
            }

            if (downloadError > 0)
            {
                _platformService.DisplayAlertOnUI(TextProvider.GetValue("warning"), string.Format(
                    TextProvider.GetValue("download_failed_for_x_items"), downloadError));
            }

            // Re-read because the deletions in the loop above may have changed the local list.
            localTokenList = await _cacheDataService.GetTokenList(true).ConfigureAwait(false);

            // update cache.
            await _cacheDataService.SaveKeyValue(DbConstants.DnRemoteTokensListKey, JsonConvert.SerializeObject(new RemoteCacheItem<TokenCache>
            {
                SyncedTime = DateTimeOffset.Now,
                Data = uiList.Select(i => new TokenCache
                {
                    AccountName = i.TokenModel.AccountName,
                    IssuerOrOrgnaization = i.TokenModel.Issuer ?? i.TokenModel.OrganisationName,
                    BackupAllowed = i.BackupAllowed,
                    Id = i.Id,
                    InLocal = i.InLocal,
                    MultiDeviceAllowed = i.MultiDeviceAllowed,
                    Synced = i.Synced,
                    GetMode = i.GetMode,
                    Downloadable = i.Downloadable,
                    DeletedInLocal = i.DeletedInLocal,
                    IsBusinessAccount = i.IsBusinessAccount
                }).ToList()
            }), false);

            // Local changes to upload: new backups of local-only tokens and updates of tokens
            // already on the server.
            List<TokenSyncModel> tokenToUploadList = new List<TokenSyncModel>();

            // add all local.
            foreach (TokenModel localToken in localTokenList)
            {
                // FirstOrDefault here tolerates duplicate Ids in the server list, unlike the
                // SingleOrDefault in the first loop.
                Token remoteToken =
                    remoteTokensResult.Data.TokenList.FirstOrDefault(j => j.Id == localToken.Id);

                // no remote token.
                if (remoteToken == null)
                {
                    // Deleted locally and absent on the server: the delete is completed locally
                    // and the token skipped.
                    if (localToken.IsDeleted)
                    {
                        await this._cacheDataService.DeleteToken(localToken.Id, true, true, false);
                        continue;
                    }

                    // Local-only rows are added after the cache was written, so the saved cache
                    // only lists tokens the server returned.
                    uiList.Add(new TokenSyncItemViewModel(localToken, selectItemCallback)
                    {
                        InLocal = true,
                        InCloud = false,
                        BackupAllowed = localToken.TkBak,
                        MultiDeviceAllowed = localToken.TkBak,
                        IsBusinessAccount = !string.IsNullOrEmpty(localToken.OrganisationId)
                    });

                    // Only tokens allowed to back up (TkBak) that are marked waiting are queued as
                    // new uploads.
                    if (localToken.TkBak && localToken.WaitingForSync)
                    {
                        tokenToUploadList.Add(new TokenSyncModel { Token = localToken, IsUpdate = false });
                    }
                }
                else if (localToken.WaitingForSync)
                {
                    // Each flag is set where the local time is strictly later than the server's,
                    // the reverse of the download test; a locally deleted token is queued with
                    // DeletedToken set so it is handled as a delete.
                    tokenToUploadList.Add(new TokenSyncModel
                    {
                        GeneralDataChanged = remoteToken.LastGeneralDataUpdatedTime.Ticks < localToken.LastGeneralDataUpdatedTime,
                        NameDataChanged = remoteToken.LastNameDataUpdatedTime.Ticks < localToken.LastNameDataUpdatedTime,
                        RuntimeDataChanged = remoteToken.LastRuntimeDataUpdatedTime.Ticks < localToken.LastRuntimeDataUpdatedTime,
                        Token = localToken,
                        IsUpdate = true,
                        DeletedToken = localToken.IsDeleted,
                    });
                }
            }

            this._platformService.DeletedTokensManualDownloadRequired = deletedTokenManualDownload;

            // No work either way: report a successful reload and return the rows built so far.
            if (tokenToUploadList.Count == 0 && tokensToDownload.Count == 0)
            {
                if (isTokenHome)
                {
                    tokenReloadCallback?.Invoke(null, null, true);
                }

                return uiList;
            }

            // The queues are handed over through the platform service so SyncTokensAsync, or a
            // later call after PIN entry, can find them.
            this._platformService.LocalTokenListWaitingForPin = tokenToUploadList;
            this._platformService.RemoteTokenListWaitingForPinUpdate = tokensToDownload;

            // The sync result is ignored; uiList is returned whatever happens, and the screen may
            // also be refreshed through tokenReloadCallback.
            await this.SyncTokensAsync(pinVerifyCallback, selectItemCallback, tokenReloadCallback, isTokenHome);

            return uiList;
        }

        /// <summary>
        /// Syncs the tokens.
        /// </summary>
        /// <returns>The tokens.</returns>
        /// <param name="pinVerifyCallback">Pin verify callback.</param>
        public async Task<bool> SyncTokensAsync(
            Action pinVerifyCallback,
            Action<TokenSyncItemViewModel, object> selectItemCallback,
            Action<List<TokenSyncItemViewModel>, string, bool> tokenReloadCallback,
            bool isTokenHome)
        {
            // Both queues on the platform service must be set before this is called (LoadTokens
            // does it); they are read without null checks.
            Account userAccount = await _cacheDataService.GetUser();

            // upload tokens.
            int uploadCount = 0;
            // Failed uploads produce a backup_failed message after the loop but do not stop the
            // download phase.
            int uploadFailedCount = 0;

            if (_platformService.LocalTokenListWaitingForPin.Count > 0)
            {
                // A non-empty second key lets tokens that need a PIN be decrypted now; without it
                // those stay encrypted and the PIN callback is raised below.
                bool decryptWithPin = !string.IsNullOrEmpty(_encryptionService.GetKey2());

                // decrypt if not encrypted.
                foreach (TokenSyncModel item in _platformService.LocalTokenListWaitingForPin)
                {
                    // do not decrypt decrypted items, or deleted.
                    if (item.Token.Decrypted || item.DeletedToken)
                    {
                        // Deleted entries are marked decrypted too, so the check below never asks
                        // for a PIN because of them.
                        item.Token.Decrypted = true;
                        continue;
                    }

                    // UnlockMode.None tokens are decrypted with the PIN flag false, which is what
                    // !decryptWithoutPin gives inside this branch.
                    bool decryptWithoutPin = item.Token.TkAuth == UnlockMode.None;
                    if (decryptWithoutPin)
                    {
                        if (!string.IsNullOrEmpty(item.Token.Hostsecret))
                        {
                            item.Token.Hostsecret = _encryptionService.DecryptString(
                                item.Token.Hostsecret,
                                !decryptWithoutPin);
                        }
                        else
                        {
                            // An empty Hostsecret sets ServerOTPVerified instead of being
                            // decrypted.
                            item.Token.ServerOTPVerified = true;
                        }

                        item.Token.Secret =
                            _encryptionService.DecryptString(item.Token.Secret, !decryptWithoutPin);
                        item.Token.Decrypted = true;

                        // cache decrypted.
                        _cacheDataService.SetDecryptedData(item.Token, true);
                    }
                    else if (decryptWithPin)
                    {
                        if (!string.IsNullOrEmpty(item.Token.Hostsecret))
                        {
                            item.Token.Hostsecret = _encryptionService.DecryptString(
                                item.Token.Hostsecret,
                                decryptWithPin);
                        }
                        else
                        {
                            item.Token.ServerOTPVerified = true;
                        }

                        item.Token.Secret =
                            _encryptionService.DecryptString(item.Token.Secret, decryptWithPin);

                        // An empty secret after decryption stops the whole sync; both queues stay
                        // set, and items decrypted so far keep their Decrypted flag.
                        if (string.IsNullOrEmpty(item.Token.Secret))
                        {
                            this._platformService.DisplayAlertOnUI(
                                TextProvider.GetValue("decrypt_error"),
                                string.Format(TextProvider.GetValue("token_with_name_failed_to_decrypt"), item.Token.AccountName));

                            return false;
                        }

                        item.Token.Decrypted = true;

                        // cache decrypted.
                        _cacheDataService.SetDecryptedData(item.Token, true);
                    }
                }

                // Any token still encrypted (needs a PIN, second key absent) raises the PIN
                // prompt; the queues remain, so calling SyncTokensAsync again after verification
                // skips items already marked Decrypted.
                if (_platformService.LocalTokenListWaitingForPin.Any(i => !i.Token.Decrypted))
                {
                    pinVerifyCallback.Invoke();
                    return false;
                }

                // The count is taken once; the item at the last index passes true as the last
                // argument of the request helpers.
                int addTokenCount = _platformService.LocalTokenListWaitingForPin.Count;
                for (int index = 0; index < addTokenCount; index++)
                {
                    try
                    {
                        TokenSyncModel item = _platformService.LocalTokenListWaitingForPin[index];

                        // Deleted entries are not uploaded: a pending delete is carried out as a
                        // device delete when IsLocalDelete is set, otherwise as a full delete
                        // without a policy update.
                        if (item.Token.IsDeleted)
                        {
                            if (item.Token.WaitingForSync)
                            {
                                if (item.Token.IsLocalDelete)
                                {
                                    await this.DeleteToken(item.Token);
                                }
                                else
                                {
                                    await this.DeleteTokenAndUpdateCache(item.Token, false).ConfigureAwait(true);
                                }
                            }

                            continue;
                        }

                        ApiResponse<Response<bool>> apiResult;
                        // Updates are sent with PUT to the token's id, new tokens with POST to
                        // Tokens.
                        if (item.IsUpdate)
                        {
                            TokenUpdateRequest tokenRequest = TokenModelHelper.DnGetUpdateRequest(
                                _encryptionService,
                                item,
                                userAccount.DeviceId,
                                userAccount.BackupKeyRevision,
                                addTokenCount - 1 == index);

                            // A part flagged as changed but produced empty stops the whole sync
                            // with an alert; uploads already done in this loop stay done.
                            if ((tokenRequest.GeneralDataChanged && string.IsNullOrEmpty(tokenRequest.GeneralData))
                                || (tokenRequest.NameDataChanged && string.IsNullOrEmpty(tokenRequest.NameData))
                                || (tokenRequest.RuntimeDataChanged && string.IsNullOrEmpty(tokenRequest.RuntimeData)))
                            {
                                this._platformService.DisplayAlertOnUI(
                                    TextProvider.GetValue("server_decrypt_error"),
                                    string.Format(TextProvider.GetValue("token_with_name_failed_to_decrypt"), item.Token.AccountName));

                                return false;
                            }

                            CancellationTokenSource cts = new CancellationTokenSource();
                            apiResult = await _restService.Put<Response<bool>>(
                                SettingsProvider.SafeIdApi,
                                tokenRequest,
                                $"Tokens/{item.Token.Id}",
                                cts.Token);
                        }
                        else
                        {
                            Token token = TokenModelHelper.DnGetAddRequest(
                                _encryptionService,
                                item,
                                userAccount.DeviceId,
                                userAccount.BackupKeyRevision,
                                addTokenCount - 1 == index);

                            // A new token must have all five parts; any empty one stops the sync
                            // in the same way.
                            if (string.IsNullOrEmpty(token.GeneralData) || string.IsNullOrEmpty(token.NameData)
                                || string.IsNullOrEmpty(token.RuntimeData) || string.IsNullOrEmpty(token.SecretData)
                                || string.IsNullOrEmpty(token.PolicyData))
                            {
                                this._platformService.DisplayAlertOnUI(
                                    TextProvider.GetValue("server_decrypt_error"),
                                    string.Format(TextProvider.GetValue("token_with_name_failed_to_decrypt"), item.Token.AccountName));

                                return false;
                            }

                            CancellationTokenSource cts = new CancellationTokenSource();
                            apiResult = await _restService.Post<Response<bool>>(
                                SettingsProvider.SafeIdApi,
                                token,
                                "Tokens",
                                cts.Token,
                                true);
                        }

                        // Only ErrorCode 0 counts as success; missing data compares unequal and is
                        // counted as a failure.
                        if (apiResult.Data?.ErrorCode == 0)
                        {
                            item.Token.IsBackuped = true;
                            // LastBackupTime is set five seconds ahead of UTC now, in ticks, and
                            // WaitingForSync is cleared before the backup data is saved.
                            item.Token.LastBackupTime = DateTimeOffset.UtcNow.AddSeconds(5).Ticks;

                            item.Token.WaitingForSync = false;
                            await _cacheDataService.UpdateTokenBackupData(item.Token);
                            uploadCount++;
                            continue;
                        }

                        uploadFailedCount++;
                    }
                    catch (Exception)
                    {
                        // Exceptions are counted like failed responses so the remaining items are
                        // still uploaded.
                        uploadFailedCount++;
                    }
                }
            }

            // The local queue is dropped even after failures; tokens that failed keep
            // WaitingForSync and are queued again by the next LoadTokens.
            _platformService.LocalTokenListWaitingForPin = null;

            if (uploadFailedCount > 0)
            {
                _platformService.ShowInformationMessageOnUI(
                    TextProvider.GetValue("action_failed"),
                    TextProvider.GetValue("backup_failed"));
            }

            // No downloads: refresh the cache flags from local tokens, report the reload on the
            // main thread and return true only if every upload worked.
            if (_platformService.RemoteTokenListWaitingForPinUpdate.Count == 0)
            {
                _platformService.RemoteTokenListWaitingForPinUpdate = null;

                await UpdateRemoteTokenCacheListForAllLocalTokens();

                _platformService.BeginInvokeOnMainThread(() =>
                {
                    tokenReloadCallback?.Invoke(null, null, true);
                });

                return uploadFailedCount == 0;
            }

            // Set when the user already agreed earlier and was sent to settings or PIN entry, so
            // the download resumes without asking again.
            if (_platformService.RemoteDownloadAccepted)
            {
                await DownloadTokensIntheQueue(
                    pinVerifyCallback,
                    selectItemCallback,
                    tokenReloadCallback,
                    isTokenHome);

                return false;
            }

            // Deleted entries are left out of the count shown to the user.
            int downloadCount = _platformService.RemoteTokenListWaitingForPinUpdate.Count(i => !i.DeletedToken);
            if (downloadCount > 0)
            {
                string downloadTokenCountMessage;

                // One token gets a new or update message; several get all-new, all-update, or a
                // mixed message with both counts, where e.g. 2 new and 1 update use the plural
                // word for 2 and the singular for 1.
                if (downloadCount == 1)
                {
                    if (_platformService.RemoteTokenListWaitingForPinUpdate.Count(i => i.IsUpdate && !i.DeletedToken) == 0)
                    {
                        downloadTokenCountMessage = TextProvider.GetValue("new_token_to_download_message");
                    }
                    else
                    {
                        downloadTokenCountMessage = TextProvider.GetValue("token_to_update_message");
                    }
                }
                else
                {
                    int updateCount = _platformService.RemoteTokenListWaitingForPinUpdate.Count(i => i.IsUpdate && !i.DeletedToken);
                    int addCount = _platformService.RemoteTokenListWaitingForPinUpdate.Count(i => !i.IsUpdate && !i.DeletedToken);

                    if (updateCount == 0)
                    {
                        downloadTokenCountMessage = string.Format(TextProvider.GetValue("new_tokens_to_download_message"), downloadCount);
                    }
                    else if (addCount == 0)
                    {
                        downloadTokenCountMessage = string.Format(TextProvider.GetValue("tokens_to_update_message"), downloadCount);
                    }
                    else
                    {
                        downloadTokenCountMessage = string.Format(
                            TextProvider.GetValue("tokens_to_add_update_message"),
                            addCount,
                            addCount == 1 ? TextProvider.GetValue("token_inmsg") : TextProvider.GetValue("tokens_inmsg"),
                            updateCount,
                            updateCount == 1 ? TextProvider.GetValue("token_inmsg") : TextProvider.GetValue("tokens_inmsg"));
                    }
                }

                // The answer is handled later in the callback; this method has already returned
                // false by then.
                this._platformService.DisplayYesNoOnUI(
                    TextProvider.GetValue("tokens_to_download"),
                    downloadTokenCountMessage,
                    async downloadAction =>
                    {
                        if (!downloadAction)
                        {
                            // Declining drops the download queue and reports a successful reload.
                            _platformService.RemoteTokenListWaitingForPinUpdate = null;

                            if (isTokenHome)
                            {
                                tokenReloadCallback?.Invoke(null, null, true);
                            }

                            return;
                        }

                        await DownloadTokensIntheQueue(
                            pinVerifyCallback,
                            selectItemCallback,
                            tokenReloadCallback,
                            isTokenHome);
                    },
                    TextProvider.GetValue("yes"),
                    TextProvider.GetValue("no"));
            }
            else
            {
                // Only deleted entries are queued, so they are processed without asking.
                await DownloadTokensIntheQueue(
                    pinVerifyCallback,
                    selectItemCallback,
                    tokenReloadCallback,
                    isTokenHome);
            }

            return false;
        }

        /// <summary>
        /// Works in two passes over RemoteTokenListWaitingForPinUpdate: fetch and check every token
        /// while merging their policies, then, if no PIN or biometric step is needed, encrypt and
        /// save them all. The queue must be set before calling.
        /// </summary>
        public async Task DownloadTokensIntheQueue(Action pinVerifyCallback, Action<TokenSyncItemViewModel, object> selectItemCallback, Action<List<TokenSyncItemViewModel>, string, bool> tokenReloadCallback, bool isTokenHome)
        {
            Account userAccount = await _cacheDataService.GetUser();

            int downloadCount = 0;
            int downloadFailedCount = 0;
            // Tokens whose server copy has a higher backup key revision than the account; any such
            // token cancels the whole download.
            int newBackupKeyCount = 0;

            // Set when any fetched token needs unlocking; enables the policy handling after the
            // first pass.
            bool requestSystemPolicyMerge = false;
            bool pinUpdateRequired = false;
            bool bioLoginChanged = false;
            // Accumulates across tokens: each check starts from the previous merged result, or
            // from the active policy for the first token that needs one.
            Policy mergedPolicy = null;
            bool activePolicyChanged = false;
            SettingsAction mergeRequestPolicy = null;

            // try to download all remote marked.
            foreach (TokenSyncModel item in _platformService.RemoteTokenListWaitingForPinUpdate)
            {
                // getMode carries the summed value from LoadTokens, e.g. 6, or the All value for
                // new tokens.
                ApiResponse<Response<Token>> apiResult = await _restService.Get<Response<Token>>(
                    SettingsProvider.SafeIdApi,
                    $"Tokens/{item.Token.Id}/devices/{userAccount.DeviceId}?getMode={(int)item.GetMode}",
                    new CancellationTokenSource().Token,
                    true);

                // A missing response ends the whole method at once with the queue still set,
                // unlike the checks below, which skip one token.
                if (apiResult.Data?.Data == null)
                {
                    if (isTokenHome)
                    {
                        tokenReloadCallback?.Invoke(null, null, false);
                    }

                    _platformService.ShowInformationMessageOnUI(
                        TextProvider.GetValue("action_failed"),
                        TextProvider.GetValue("token_download_failed_check_network_or_try_individual"));

                    downloadFailedCount++;
                    return;
                }

                // Each part flagged as changed, or every part of a new token, must be present; a
                // missing part counts as a failure, which later blocks saving for all tokens.
                if ((item.NameDataChanged || !item.IsUpdate) && string.IsNullOrEmpty(apiResult.Data?.Data.NameData))
                {
                    downloadFailedCount++;
                    continue;
                }

                if ((item.GeneralDataChanged || !item.IsUpdate) && string.IsNullOrEmpty(apiResult.Data?.Data.GeneralData))
                {
                    downloadFailedCount++;
                    continue;
                }

                if ((item.RuntimeDataChanged || !item.IsUpdate) && string.IsNullOrEmpty(apiResult.Data?.Data.RuntimeData))
                {
                    downloadFailedCount++;
                    continue;
                }

                // New tokens must also bring policy and secret data.
                if (!item.IsUpdate && string.IsNullOrEmpty(apiResult.Data?.Data.PolicyData))
                {
                    downloadFailedCount++;
                    continue;
                }

                if (!item.IsUpdate && string.IsNullOrEmpty(apiResult.Data?.Data.SecretData))
                {
                    downloadFailedCount++;
                    continue;
                }

                // Tokens under another backup key revision are skipped; only a higher server
                // revision is counted, a lower one is skipped silently.
                if (apiResult.Data.Data.BackupKeyRevision != userAccount.BackupKeyRevision)
                {
                    if (apiResult.Data.Data.BackupKeyRevision > userAccount.BackupKeyRevision)
                    {
                        newBackupKeyCount++;
                    }

                    continue;
                }

                // The server copy is turned into a TokenModel with the encryption service and
                // replaces the queued model; null stops the whole method with an alert.
                TokenModel remoteToken = TokenModelHelper.DnGetTokenModel(_encryptionService, apiResult.Data.Data);
                if (remoteToken != null)
                {
                    item.Token = remoteToken;
                }
                else
                {
                    this._platformService.DisplayAlertOnUI(
                        TextProvider.GetValue("server_decrypt_error"),
                        string.Format(TextProvider.GetValue("token_with_name_failed_to_decrypt"), item.Token?.AccountName ?? string.Empty));

                    return;
                }

                // check if requires updated policy.
                if (item.Token.TkAuth != UnlockMode.None)
                {
                    // Only tokens that need unlocking take part in the policy merge.
                    requestSystemPolicyMerge = true;

                    bool requireUpdatePin;
                    bool requireUpdateBio;
                    Policy tokenMergedPolicy;
                    bool policyChanged;
                    try
                    {
                        (requireUpdatePin, requireUpdateBio, tokenMergedPolicy, policyChanged) =
                            PinHelper.DnIsPolicyUpdateRequired(
                                mergedPolicy == null ? this._platformService.ActivePolicy : mergedPolicy,
                                item.Token);
                    }
                    catch (Exception)
                    {
                        this._platformService.ShowInformationMessageOnUI(
                            TextProvider.GetValue("action_failed"),
                            TextProvider.GetValue("cannot_get_active_policy_restrat_app"));
                        // If the policy check throws, a restart message is shown and this token's
                        // policy is left out, but the token stays queued and is still saved later.
                        continue;
                    }

                    mergedPolicy = tokenMergedPolicy;
                    if (requireUpdatePin)
                    {
                        pinUpdateRequired = true;
                    }

                    if (requireUpdateBio)
                    {
                        bioLoginChanged = true;
                    }

                    if (policyChanged)
                    {
                        activePolicyChanged = true;
                    }
                }
            }

            // A newer backup key on the server is checked first and cancels the download before
            // any other failure is reported.
            if (newBackupKeyCount > 0)
            {
                if (isTokenHome)
                {
                    tokenReloadCallback?.Invoke(null, null, false);
                }

                _platformService.ShowInformationMessageOnUI(
                    TextProvider.GetValue("action_failed"),
                    TextProvider.GetValue("token_download_failed_new_backup_key_on_server"));

                return;
            }

            // Any failed check cancels saving for every queued token, not only for the failed
            // ones.
            if (downloadFailedCount > 0)
            {
                if (isTokenHome)
                {
                    tokenReloadCallback?.Invoke(null, null, false);
                }

                _platformService.ShowInformationMessageOnUI(
                    TextProvider.GetValue("action_failed"),
                    TextProvider.GetValue("token_download_failed_check_network_or_try_individual"));

                return;
            }

            // The biometric step is dropped when the device cannot do local authentication or
            // biometrics are already set up.
            if (!_cacheDataService.GetCanSupportLocalAuthentication())
            {
                bioLoginChanged = false;
            }

            string bioLoginTypeName = _cacheDataService.GetBioLoginType();
            bool isBioSetup = await _cacheDataService.GetBiometricAuthSetup();
            if (isBioSetup)
            {
                bioLoginChanged = false;
            }

            if (requestSystemPolicyMerge)
            {
                // Carries the merged policy and the required steps to SettingsHomeViewModel.
                mergeRequestPolicy = new SettingsAction
                {
                    Policy = mergedPolicy,
                    BiometricUpdateRequired = bioLoginChanged,
                    PinUpdateRequired = pinUpdateRequired,
                };

                // Without a PIN the user has to set one up first: accepting sets
                // RemoteDownloadAccepted so SyncTokensAsync resumes the download later, and
                // declining clears both queues.
                if (!this._platformService.IsPinSetuped)
                {
                    this._platformService.DisplayYesNoOnUI(
                        bioLoginChanged ? string.Format(TextProvider.GetValue("token_requries_pin_bio"), bioLoginTypeName) : TextProvider.GetValue("token_requries_pin"),
                        bioLoginChanged ? string.Format(TextProvider.GetValue("token_requries_pin_message_bio"), bioLoginTypeName) : TextProvider.GetValue("token_requries_pin_message"),
                        async result =>
                        {
                            if (result)
                            {
                                this._platformService.RemoteDownloadAccepted = true;
                                await this._platformService.NavigateToAsync(
                                    typeof(SettingsHomeViewModel),
                                    mergeRequestPolicy,
                                    false,
                                    false);
                            }
                            else
                            {
                                this._platformService.RemoteTokenListWaitingForPinUpdate = null;
                                this._platformService.LocalTokenListWaitingForPin = null;

                                if (isTokenHome)
                                {
                                    tokenReloadCallback?.Invoke(null, null, false);
                                }
                            }
                        },
                        "Yes",
                        "No");

                    return;
                }

                // Same accept or decline handling when the merged policy needs a PIN update.
                if (pinUpdateRequired)
                {
                    this._platformService.DisplayYesNoOnUI(
                            bioLoginChanged ? string.Format(TextProvider.GetValue("pin_update_requires_bio"), bioLoginTypeName) : TextProvider.GetValue("pin_update_requires"),
                            bioLoginChanged ? string.Format(TextProvider.GetValue("pin_update_requires_message_bio"), bioLoginTypeName) : TextProvider.GetValue("pin_update_requires_message"),
                            async result =>
                            {
                                if (result)
                                {
                                    this._platformService.RemoteDownloadAccepted = true;
                                    await this._platformService.NavigateToAsync(
                                        typeof(SettingsHomeViewModel),
                                        mergeRequestPolicy,
                                        false,
                                        false);
                                }
                                else
                                {
                                    this._platformService.RemoteTokenListWaitingForPinUpdate = null;
                                    this._platformService.LocalTokenListWaitingForPin = null;

                                    if (isTokenHome)
                                    {
                                        tokenReloadCallback?.Invoke(null, null, false);
                                    }
                                }
                            },
                            "Yes",
                            "No");

                    return;
                }

                // Same handling when only the biometric step is needed.
                if (bioLoginChanged)
                {
                    this._platformService.DisplayYesNoOnUI(
                        string.Format(TextProvider.GetValue("bio_update_requires"), bioLoginTypeName),
                        string.Format(TextProvider.GetValue("bio_update_requires_message"), bioLoginTypeName),
                        async result =>
                        {
                            if (result)
                            {
                                this._platformService.RemoteDownloadAccepted = true;
                                await this._platformService.NavigateToAsync(
                                    typeof(SettingsHomeViewModel),
                                    mergeRequestPolicy,
                                    false,
                                    false);
                            }
                            else
                            {
                                this._platformService.RemoteTokenListWaitingForPinUpdate = null;
                                this._platformService.LocalTokenListWaitingForPin = null;

                                if (isTokenHome)
                                {
                                    tokenReloadCallback?.Invoke(null, null, false);
                                }
                            }
                        },
                        "Yes",
                        "No");
                    return;
                }

                // With no user step needed, a changed policy is saved under ActivePolicyKey and
                // made active before the tokens are stored.
                if (activePolicyChanged)
                {
                    await this._localDatabaseService.AddKeyValuePair(
                        DbConstants.ActivePolicyKey,
                        JsonConvert.SerializeObject(mergedPolicy),
                        0L,
                        false).ConfigureAwait(false);
                    this._platformService.ActivePolicy = mergedPolicy;
                    this._platformService.SetAppInteractionEventAndTimer();
                }

                // A PIN is set but the second key is not loaded, so PIN-protected secrets cannot
                // be encrypted yet; ask for the PIN and mark the download accepted so it resumes
                // afterwards.
                if (_platformService.IsPinSetuped && string.IsNullOrEmpty(_encryptionService.GetKey2()))
                {
                    pinVerifyCallback.Invoke();
                    this._platformService.RemoteDownloadAccepted = true;
                    return;
                }
            }

            // From here the queue is committed; clearing the flag stops SyncTokensAsync from
            // calling this method again.
            this._platformService.RemoteDownloadAccepted = false;
            // Ids of tokens saved in this pass, registered for this device on the server after the
            // loop.
            List<Guid> savedTokenIds = new List<Guid>();

            // add all items.
            foreach (TokenSyncModel item in _platformService.RemoteTokenListWaitingForPinUpdate)
            {
                try
                {
                    // Tokens that need unlocking are encrypted with the PIN flag; the values from
                    // before encryption are kept because AddToken receives both forms.
                    bool encryptWithPin = item.Token.TkAuth != UnlockMode.None;

                    string secret = item.Token.Secret;
                    string hostsecret = item.Token.Hostsecret;

                    item.Token.WaitingForSync = false;
                    if (!string.IsNullOrEmpty(item.Token.Hostsecret))
                    {
                        item.Token.Hostsecret = _encryptionService.EncryptString(item.Token.Hostsecret, encryptWithPin);
                    }

                    if (!string.IsNullOrEmpty(item.Token.Secret))
                    {
                        item.Token.Secret = _encryptionService.EncryptString(
                            item.Token.Secret,
                            encryptWithPin);
                    }

                    bool saved;
                    // A queued deleted entry is first removed locally and then added again from
                    // the server copy.
                    if (item.DeletedToken)
                    {
                        await _cacheDataService.DeleteToken(
                            item.Token.Id,
                            false,
                            true,
                            false);

                        item.Token.IsBackuped = true;
                        item.Token.LastBackupTime = DateTimeOffset.UtcNow.Ticks;
                        // A token without a secret cannot be stored and is counted as failed.
                        if (string.IsNullOrEmpty(item.Token.Secret) || string.IsNullOrEmpty(secret))
                        {
                            downloadFailedCount++;
                            continue;
                        }

                        saved = await _cacheDataService.AddToken(item.Token, secret, hostsecret).ConfigureAwait(true);
                    }
                    else if (item.IsUpdate)
                    {
                        item.Token.IsBackuped = true;
                        item.Token.LastBackupTime = DateTimeOffset.UtcNow.Ticks;
                        // Updates are saved from the whole sync model, so its change flags reach
                        // SaveTokenFromRemote.
                        saved = await _cacheDataService.SaveTokenFromRemote(item).ConfigureAwait(true);
                    }
                    else
                    {
                        // new.
                        item.Token.IsBackuped = true;
                        item.Token.LastBackupTime = DateTimeOffset.UtcNow.Ticks;
                        if (string.IsNullOrEmpty(item.Token.Secret) || string.IsNullOrEmpty(secret))
                        {
                            downloadFailedCount++;
                            continue;
                        }

                        saved = await _cacheDataService.AddToken(item.Token, secret, hostsecret).ConfigureAwait(true);
                    }

                    if (saved)
                    {
                        downloadCount++;
                        savedTokenIds.Add(item.Token.Id);
                    }
                    else
                    {
                        downloadFailedCount++;
                    }
                }
                catch (Exception)
                {
                    downloadFailedCount++;
                }
            }

            CancellationTokenSource cts = new CancellationTokenSource();
            // The result is not checked; the call is made even when nothing was saved, with an
            // empty Ids list.
            await _restService.Post<Response<bool>>(
                SettingsProvider.SafeIdApi,
                new DeviceTokenRegister
                {
                    Ids = savedTokenIds
                },
                $"UserDevices/{userAccount.DeviceId}/Tokens",
                cts.Token,
                true);

            // Brings the cached rows in line with the tokens now stored locally.
            await UpdateRemoteTokenCacheListForAllLocalTokens();

            _platformService.LocalTokenListWaitingForPin = null;
            _platformService.RemoteTokenListWaitingForPinUpdate = null;

            // With a select callback the list is rebuilt from the cache and local store; otherwise
            // the caller gets no list and an empty time.
            if (tokenReloadCallback != null)
            {
                if (selectItemCallback != null)
                {
                    var (list, time) = await LoadTokensFromCacheAndLocal(selectItemCallback);
                    tokenReloadCallback.Invoke(list, time, true);
                }
                else
                {
                    tokenReloadCallback.Invoke(null, string.Empty, true);
                }
            }

            // Failures in the save pass are reported after the reload, with their count.
            if (downloadFailedCount > 0)
            {
                _platformService.ShowInformationMessageOnUI(
                    TextProvider.GetValue("action_failed"),
                    string.Format(TextProvider.GetValue("some_tokens_failed_download"), downloadFailedCount));
            }
        }

        /// <summary>
        /// Deletes the token.
        /// </summary>
        /// <returns>The token.</returns>
        /// <param name="token">Token.</param>
        public async Task<bool> DeleteToken(TokenModel token)
        {
            // Called with false so no registration prompt appears; a LastBackupTime below 1 means
            // the token was never backed up and is only deleted locally.
            Account userAccount = await GetLocalUser(false);

            if (token.LastBackupTime < 1)
            {
                // no backup record.
                return await this._cacheDataService.DeleteToken(token.Id, true, true, false);
            }

            // delete from remote.
            RemoteCacheItem<TokenCache> localCache = await this._cacheDataService.GetRemoteTokensList().ConfigureAwait(true);

            // device not registered.
            if (localCache == null || userAccount.DeviceId == 0)
            {
                // delete from local.
                return await this._cacheDataService.DeleteToken(token.Id, true, true, false);
            }

            // remote token.
            TokenCache remoteToken = localCache.Data.FirstOrDefault(i => i.Id == token.Id);
            // The cached row is marked deleted on this device; the cache is saved whichever way
            // the server call ends.
            if (remoteToken != null)
            {
                remoteToken.DeletedInLocal = true;
                remoteToken.InLocal = false;
            }

            CancellationTokenSource cts = new CancellationTokenSource();
            // Removes the token from this device only (device id in the path), unlike
            // DeleteTokenAndUpdateCache, which deletes by token id alone.
            ApiResponse<Response<bool>> apiResult = await _restService.Delete<Response<bool>>(
                SettingsProvider.SafeIdApi,
                $"tokens/{token.Id}/devices/{userAccount.DeviceId}",
                cts.Token,
                true);

            // Codes 0 and 40001 count as success; on anything else, or no data, the cache is saved
            // and the token still deleted locally, passing false where the success path passes
            // true as the last argument.
            if (apiResult.Data == null || (apiResult.Data.ErrorCode != 0 && apiResult.Data.ErrorCode != 40001))
            {
                await this._cacheDataService.SaveKeyValue(
                    DbConstants.DnRemoteTokensListKey,
                    JsonConvert.SerializeObject(localCache),
                    false);

                return await this._cacheDataService.DeleteToken(token.Id, true, false, false);
            }

            // On success the cache is saved only if the local delete worked.
            bool delete = await _cacheDataService.DeleteToken(token.Id, true, false, true);
            if (!delete)
            {
                return false;
            }

            await this._cacheDataService.SaveKeyValue(
                    DbConstants.DnRemoteTokensListKey,
                    JsonConvert.SerializeObject(localCache),
                    false);

            return true;
        }

        /// <summary>
        /// Deletes the token and update cache.
        /// </summary>
        /// <returns>The token and update cache.</returns>
        /// <param name="token">Token.</param>
        public async Task<bool> DeleteTokenAndUpdateCache(TokenModel token, bool updatePolicy)
        {
            // Becomes true when no other token needs unlocking, the login type is none and a
            // hashed PIN exists; the PIN data is cleared only after a successful delete.
            bool removePin = false;
            Account userAccount = await GetLocalUser(false);

            if (updatePolicy)
            {
                // The policy is rebuilt from every other local token (argument false here) and
                // made active before it is known whether the delete works.
                List<TokenModel> localTokenList = await _cacheDataService.GetTokenList(false).ConfigureAwait(false);

                var mergedPolicy = PinHelper.DnGetMergePolicy(localTokenList.Where(i => i.Id != token.Id).ToList());
                await this._localDatabaseService.AddKeyValuePair(DbConstants.ActivePolicyKey, JsonConvert.SerializeObject(mergedPolicy), 0L, false).ConfigureAwait(false);
                this._platformService.ActivePolicy = mergedPolicy;

                this._platformService.SetAppInteractionEventAndTimer();

                if (!localTokenList.Any(i =>
                        i.Id != token.Id && i.TkAuth != UnlockMode.None))
                {
                    string pinValue = await _cacheDataService.GetAppHashedPin().ConfigureAwait(false);
                    if ((await _cacheDataService.GetAppLoginType().ConfigureAwait(false)) == DbConstants.LoginTypeNone && !string.IsNullOrEmpty(pinValue))
                    {
                        removePin = true;
                    }
                }
            }

            // Stays true only when the local delete taken on the chosen path succeeds.
            bool success = true;

            // delete from remote.
            RemoteCacheItem<TokenCache> localCache = await _cacheDataService.GetRemoteTokensList().ConfigureAwait(true);

            // device not registered.
            if (localCache == null || userAccount.DeviceId == 0)
            {
                // delete from local.

                success = await _cacheDataService.DeleteToken(token.Id, false, true, false);
            }
            else
            {
                // remote token.
                TokenCache remoteToken = localCache.Data.FirstOrDefault(i => i.Id == token.Id);
                // Not in the cached server list: delete locally only.
                if (remoteToken == null)
                {
                    // no remote token.
                    success = await _cacheDataService.DeleteToken(token.Id, false, false, true);
                }
                else
                {
                    // Deletes the token itself on the server by id.
                    CancellationTokenSource cts = new CancellationTokenSource();
                    ApiResponse<Response<bool>> apiResult =
                        await _restService.Delete<Response<bool>>(
                            SettingsProvider.SafeIdApi,
                            $"tokens/{token.Id}",
                            cts.Token,
                            true);

                    // On failure the local delete still runs, but the cached list keeps the row.
                    if (apiResult.Data == null || (apiResult.Data.ErrorCode != 0 && apiResult.Data.ErrorCode != 40001))
                    {
                        success = await _cacheDataService.DeleteToken(token.Id, false, false, false);
                    }
                    else
                    {
                        // On success the row is removed from the cached list and saved before the
                        // local delete.
                        localCache.Data = localCache.Data.Where(i => i.Id != token.Id).ToList();
                        await _cacheDataService.SaveKeyValue(DbConstants.DnRemoteTokensListKey, JsonConvert.SerializeObject(localCache), false);
                        success = await _cacheDataService.DeleteToken(token.Id, false, false, true);
                    }
                }
            }

            if (removePin && success)
            {
                // Clears the hashed PIN and the three second-key entries, then resets the
                // encryption service keeping its first key and null as the second.
                await _cacheDataService.SaveKeyValue(DbConstants.DnAppHashedPinKey, null, true).ConfigureAwait(false);
                await _cacheDataService.SaveKeyValue(DbConstants.DnAppMasterKey2, null, true).ConfigureAwait(false);
                await _cacheDataService.SaveKeyValue(DbConstants.DnAppBackupMasterKey2, null, true).ConfigureAwait(false);
                await _cacheDataService.SaveKeyValue(DbConstants.DnAppLoginEncryptCheckKey2, null, true).ConfigureAwait(false);
                _encryptionService.SetKey(_encryptionService.GetKey(), null);
            }

            return success;
        }

        /// <summary>
        /// Backups the token.
        /// </summary>
        /// <returns>The token.</returns>
        /// <param name="token">Token.</param>
        public async Task<bool> BackupToken(TokenModel token)
        {
            Account userAccount = await GetLocalUser(false);

            if (userAccount == null)
            {
                return false;
            }

            // All five parts must come back non-empty; any empty part aborts with an alert before
            // the network call.
            Token apiToken = TokenModelHelper.DnGetAddRequestFromModel(
                _encryptionService,
                token,
                userAccount.DeviceId,
                userAccount.BackupKeyRevision,
                true);
            if (string.IsNullOrEmpty(apiToken.GeneralData) || string.IsNullOrEmpty(apiToken.NameData) || string.IsNullOrEmpty(apiToken.RuntimeData) || string.IsNullOrEmpty(apiToken.SecretData) || string.IsNullOrEmpty(apiToken.PolicyData))
            {
                this._platformService.DisplayAlertOnUI(
                    TextProvider.GetValue("server_decrypt_error"),
                    string.Format(TextProvider.GetValue("token_with_name_failed_to_decrypt"), token.AccountName));

                return false;
            }

            CancellationTokenSource cts = new CancellationTokenSource();
            ApiResponse<Response<bool>> apiResult = await _restService.Post<Response<bool>>(
                SettingsProvider.SafeIdApi,
                apiToken,
                "Tokens",
                cts.Token,
                true);

            // Only ErrorCode 0 succeeds; the local token record is not changed here, only its
            // cached remote row.
            if (apiResult.Data?.ErrorCode == 0)
            {
                await this.UpdateRemoteCacheWithASingleToken(token);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same upload as BackupToken, but ErrorCode 30019 is also accepted, and the token is then
        /// marked backed up and synced locally.
        /// </summary>
        public async Task<bool> BackupTokenAndUpdateLocal(TokenModel token)
        {
            Account userAccount = await GetLocalUser(false);

            if (userAccount == null)
            {
                return false;
            }

            Token apiToken = TokenModelHelper.DnGetAddRequestFromModel(
                _encryptionService,
                token,
                userAccount.DeviceId,
                userAccount.BackupKeyRevision,
                true);
            if (string.IsNullOrEmpty(apiToken.GeneralData) || string.IsNullOrEmpty(apiToken.NameData) || string.IsNullOrEmpty(apiToken.RuntimeData) || string.IsNullOrEmpty(apiToken.SecretData) || string.IsNullOrEmpty(apiToken.PolicyData))
            {
                this._platformService.DisplayAlertOnUI(
                    TextProvider.GetValue("server_decrypt_error"),
                    string.Format(TextProvider.GetValue("token_with_name_failed_to_decrypt"), token.AccountName));

                return false;
            }

            CancellationTokenSource cts = new CancellationTokenSource();
            ApiResponse<Response<bool>> apiResult = await _restService.Post<Response<bool>>(
                SettingsProvider.SafeIdApi,
                apiToken,
                "Tokens",
                cts.Token,
                true);

            if (apiResult.Data?.ErrorCode == 0 || apiResult.Data?.ErrorCode == 30019)
            {
                token.IsBackuped = true;
                token.LastBackupTime = DateTimeOffset.UtcNow.Ticks;

                token.WaitingForSync = false;

                await this.UpdateRemoteCacheWithASingleToken(token);
                // The result comes from the local update, not from the server call.
                return await this._cacheDataService.UpdateTokenBackupData(token);
            }

            return false;
        }

        private async Task UpdateRemoteCacheWithASingleToken(TokenModel token)
        {
            RemoteCacheItem<TokenCache> localCache = await this._cacheDataService.GetRemoteTokensList().ConfigureAwait(true);
            // Nothing happens when no cached list exists.
            if (localCache != null)
            {
                TokenCache localTokenCache =
                    localCache.Data.FirstOrDefault(i => i.Id == token.Id);

                // An existing row is flagged present, synced and not deleted; otherwise a row
                // fetched in full is added.
                if (localTokenCache != null)
                {
                    localTokenCache.InLocal = true;
                    localTokenCache.Synced = true;
                    localTokenCache.DeletedInLocal = false;
                }
                else
                {
                    localCache.Data.Add(new TokenCache
                    {
                        AccountName = token.AccountName,
                        IssuerOrOrgnaization = token.Issuer ?? token.OrganisationName,
                        BackupAllowed = token.TkBak,
                        Id = token.Id,
                        InLocal = true,
                        MultiDeviceAllowed = token.TkMtd,
                        Synced = true,
                        GetMode = TokenGetMode.All,
                        Downloadable = true,
                        DeletedInLocal = false,
                        IsBusinessAccount = !string.IsNullOrEmpty(token.OrganisationId)
                    });
                }

                await this._cacheDataService.SaveKeyValue(DbConstants.DnRemoteTokensListKey, JsonConvert.SerializeObject(localCache), false);
            }
        }

        /// <summary>
        /// Re-derives the cached flags from the local store in two passes: each cached row from its
        /// local token, then local tokens missing from the cache.
        /// </summary>
        private async Task UpdateRemoteTokenCacheListForAllLocalTokens()
        {
            RemoteCacheItem<TokenCache> localCache = await this._cacheDataService.GetRemoteTokensList().ConfigureAwait(true);
            if (localCache == null)
            {
                return;
            }

            List<TokenModel> localTokenList = await this._cacheDataService.GetTokenList(true);

            foreach (TokenCache item in localCache.Data)
            {
                TokenModel localToken = localTokenList.FirstOrDefault(i => i.Id == item.Id);
                if (localToken == null)
                {
                    // A cached row with no local token is neither present, synced nor deleted
                    // here.
                    item.InLocal = false;
                    item.Synced = false;
                    item.DeletedInLocal = false;
                }
                else
                {
                    // Synced mirrors WaitingForSync, and a deleted local token shows
                    // DeletedInLocal rather than InLocal.
                    item.InLocal = !localToken.IsDeleted;
                    item.Synced = !localToken.WaitingForSync;
                    item.DeletedInLocal = localToken.IsDeleted;
                }
            }

            foreach (TokenModel localToken in localTokenList)
            {
                TokenCache tokenCache =
                    localCache.Data.FirstOrDefault(i => i.Id == localToken.Id);
                if (tokenCache == null)
                {
                    // Only tokens allowed to back up, already backed up and not waiting are added,
                    // as synced rows fetched in full.
                    if (!localToken.WaitingForSync && localToken.TkBak && localToken.IsBackuped)
                    {
                        localCache.Data.Add(
                            new TokenCache
                            {
                                AccountName = localToken.AccountName,
                                IssuerOrOrgnaization = localToken.Issuer ?? localToken.OrganisationName,
                                BackupAllowed = true,
                                Id = localToken.Id,
                                InLocal = true,
                                MultiDeviceAllowed = localToken.TkMtd,
                                Synced = true,
                                GetMode = TokenGetMode.All,
                                Downloadable = true,
                                DeletedInLocal = false,
                                IsBusinessAccount = !string.IsNullOrEmpty(localToken.OrganisationId)
                            });
                    }
                }
                else
                {
                    // just to refresh.
                    tokenCache.AccountName = localToken.AccountName;
                    // An empty issuer, not only a null one, falls back to the organisation name
                    // here, unlike the ?? used when rows are created.
                    tokenCache.IssuerOrOrgnaization = string.IsNullOrEmpty(localToken.Issuer) ? localToken.OrganisationName : localToken.Issuer;
                }
            }

            await this._cacheDataService.SaveKeyValue(DbConstants.DnRemoteTokensListKey, JsonConvert.SerializeObject(localCache), false);
        }

        public async Task CheckAndUpdatePushToken()
        {
            KeyValue val = await this._localDatabaseService.GetKeyValueAsync(DbConstants.PushNotificationKey);
            // No stored record means no push id to send.
            if (!string.IsNullOrEmpty(val?.Value))
            {
                PushNotificationData pushData = JsonConvert.DeserializeObject<PushNotificationData>(val.Value);
                // Only a push id that differs from SubmitedPushId is sent.
                if (pushData.SubmitedPushId != pushData.PushId)
                {
                    Account userAccount = await this.GetLocalUser(false);
                    if (userAccount == null)
                    {
                        return;
                    }

                    CancellationTokenSource cts = new CancellationTokenSource();
                    ApiResponse<Response<bool>> apiResult =
                        await this._restService.Put<Response<bool>>(
                            SettingsProvider.SafeIdApi,
                            new UserDevice
                            {
                                DeviceName = this._deviceService.GetDeviceDescription(),
                                PushType = pushData.PushType,
                                PushNotificationId = pushData.PushId,
                            },
                            $"UserDevices/{userAccount.DeviceId}",
                            cts.Token).ConfigureAwait(true);
                    // On failure the record is left unchanged so a later call tries again.
                    if (apiResult.Data == null || !apiResult.Data.Data)
                    {
                        return;
                    }

                    // Rewriting the record with SubmitedPushId equal to PushId makes later calls
                    // do nothing until the id changes.
                    await this._localDatabaseService.AddKeyValuePair(
                            DbConstants.PushNotificationKey,
                            JsonConvert.SerializeObject(new PushNotificationData
                            {
                                DeviceType = pushData.DeviceType,
                                PushId = pushData.PushId,
                                PushType = pushData.PushType,
                                SubmitedPushId = pushData.PushId
                            }),
                            0L,
                            false);
                }
            }
        }

        /// <summary>
        /// Builds the sync screen list without any network call: rows from the cached server list,
        /// then local tokens that are not deleted and not in that cache.
        /// </summary>
        public async Task<(List<TokenSyncItemViewModel> list, string time)> LoadTokensFromCacheAndLocal(Action<TokenSyncItemViewModel, object> selectItemCallback)
        {
            List<TokenSyncItemViewModel> list = new List<TokenSyncItemViewModel>();

            RemoteCacheItem<TokenCache> localCache = await _cacheDataService.GetRemoteTokensList().ConfigureAwait(true);

            if (localCache != null)
            {
                // Cached rows always count as in the cloud; the issuer-or-organisation text goes
                // into Issuer.
                list = localCache.Data.Select(i => new TokenSyncItemViewModel(new TokenModel { Id = i.Id, AccountName = i.AccountName, Issuer = i.IssuerOrOrgnaization }, selectItemCallback)
                {
                    InLocal = i.InLocal,
                    InCloud = true,
                    Synced = i.Synced,
                    BackupAllowed = i.BackupAllowed,
                    IsBusinessAccount = i.IsBusinessAccount,
                    MultiDeviceAllowed = i.MultiDeviceAllowed,
                    Id = i.Id,
                    Downloadable = i.Downloadable,
                    GetMode = i.GetMode,
                    DeletedInLocal = i.DeletedInLocal
                }).ToList();

                // Local tokens are matched against the cache by Id, so a token in both appears
                // once, as its cached row.
                List<TokenModel> localTokens = (await _cacheDataService.GetTokenList(true).ConfigureAwait(false))
                    .Where(i => !i.IsDeleted && localCache.Data.All(j => j.Id != i.Id)).ToList();

                list.AddRange(localTokens.Select(i => new TokenSyncItemViewModel(i, selectItemCallback) { InLocal = true, InCloud = false, BackupAllowed = i.TkBak, MultiDeviceAllowed = i.TkMtd, IsBusinessAccount = !string.IsNullOrEmpty(i.OrganisationId) }));

                // The time shown is when the cached list was last written by LoadTokens.
                string syncTime = StringHelper.GetFormattedSyncTime(localCache.SyncedTime);

                return (list, syncTime);
            }

            // With no cache both values are null, unlike the empty time DownloadTokensIntheQueue
            // passes when it has no select callback.
            return (null, null);
        }

        public async Task<bool> EmailBackupKey(string key)
        {
            CancellationTokenSource cts = new CancellationTokenSource();
            // The key is encrypted with StringCipher.EncryptCryptoJS before being posted.
            ApiResponse<Response<bool>> apiResult = await this._restService.Post<Response<bool>>(
                SettingsProvider.SafeIdApi,
                new BackupKeyEmailRequest
                {
                    Key = StringCipher.EncryptCryptoJS(key, "EMAIL_BACKUP_KEY_PLACEHOLDER"),
                },
                "Accounts/EmailBackupKey",
                cts.Token,
                true).ConfigureAwait(true);
            // A null response, null data or a false result all give false.
            if (apiResult == null || apiResult.Data == null || apiResult.Data.Data == false)
            {
                return false;
            }

            return true;
        }
    }
}
