using Ralmefen.SafeId.Base.Database;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Models;
using Ralmefen.SafeID.Common.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Ralmefen.SafeId.Authenticator.Mc.Services
{
    public class NotificationManageService : INotificationManageService
    {
        private const string Tag = "NotificationService";
        private readonly ILoggerService _loggerService;
        private readonly PlatformService _platformService;
        private readonly ITokenSyncService _tokenSyncService;
        private readonly ICacheDataService _cacheDataService;
        private readonly ILocalDatabaseService _localDatabaseService;
        private readonly IEncryptionService _encryptionService;

        public NotificationManageService(ILoggerService loggerService,
            IPlatformService platformService,
            ITokenSyncService tokenSyncService,
            ICacheDataService cacheDataService,
            ILocalDatabaseService localDatabaseService,
            IEncryptionService encryptionService)
        {
            _loggerService = loggerService;
            _platformService = (PlatformService) platformService;
            _tokenSyncService = tokenSyncService;
            _cacheDataService = cacheDataService;
            _localDatabaseService = localDatabaseService;
            _encryptionService = encryptionService;
        }

        /// <summary>
        /// A token was added to this device on the server: download it into the local store.
        /// </summary>
        public bool AddToken(string tokenIdValue)
        {
            if (!Guid.TryParse(tokenIdValue, out var tokenId))
            {
                return false;
            }

            if (string.IsNullOrEmpty(_encryptionService.GetKey()))
            {
                // the app is locked: the token list downloads it with its sync after the unlock
                return false;
            }

            DownloadToken(tokenId);
            return true;
        }

        /// <summary>
        /// A token was deleted on the server: remove it from the local store and the cached cloud list.
        /// </summary>
        public async Task<bool> DeleteToken(string tokenIdValue)
        {
            if (!Guid.TryParse(tokenIdValue, out var tokenId))
            {
                return false;
            }

            try
            {
                var deleted = await _cacheDataService.DeleteToken(tokenId, false, true, true);

                var localCache = await _cacheDataService.GetRemoteTokensList();
                if (localCache?.Data != null && localCache.Data.Any(i => i.Id == tokenId))
                {
                    localCache.Data = localCache.Data.Where(i => i.Id != tokenId).ToList();
                    await _cacheDataService.SaveKeyValue(DbConstants.DnRemoteTokensListKey, JsonConvert.SerializeObject(localCache), false);
                }

                NotifyScreens(SafeIDConstants.TokenDelete);
                return deleted;
            }
            catch (Exception e)
            {
                _loggerService.Error(Tag, e);
                return false;
            }
        }

        /// <summary>
        /// This device was removed from the account: forget the account and its cloud data on this device.
        /// </summary>
        public async Task DeleteDevice()
        {
            try
            {
                await _cacheDataService.CleanRemoteDataOnUnauthorize();
                await _cacheDataService.SaveKeyValue(DbConstants.DnServerUserKey, null, true);
                await _cacheDataService.SaveKeyValue(DbConstants.DnRemoteTokensListKey, null, true);
                _platformService.OnlineLoginCheckForHomeDone = false;

                NotifyScreens(SafeIDConstants.DeviceDelete);
            }
            catch (Exception e)
            {
                _loggerService.Error(Tag, e);
            }
        }

        /// <summary>
        /// Keeps the push token of this device and sends it to the server when it changed.
        /// </summary>
        public async void UpdatePushToken(string token, DeviceType deviceType, PushType pushType)
        {
            try
            {
                var storedValue = await _localDatabaseService.GetKeyValueAsync(DbConstants.PushNotificationKey);
                var storedData = string.IsNullOrEmpty(storedValue?.Value)
                    ? null
                    : JsonConvert.DeserializeObject<PushNotificationData>(storedValue.Value);

                await _localDatabaseService.AddKeyValuePair(DbConstants.PushNotificationKey, JsonConvert.SerializeObject(new PushNotificationData
                {
                    DeviceType = deviceType,
                    PushId = token,
                    PushType = pushType,
                    SubmitedPushId = storedData?.SubmitedPushId
                }));

                await _tokenSyncService.CheckAndUpdatePushToken();
            }
            catch (Exception e)
            {
                _loggerService.Error(Tag, e);
            }
        }

        private async void DownloadToken(Guid tokenId)
        {
            try
            {
                if (await _cacheDataService.GetUser() == null || !await _tokenSyncService.CheckServerBackupKey())
                {
                    return;
                }

                var localToken = (await _cacheDataService.GetTokenList(true)).FirstOrDefault(i => i.Id == tokenId);
                if (localToken == null || localToken.IsDeleted)
                {
                    _platformService.RemoteTokenListWaitingForPinUpdate = new List<TokenSyncModel>
                    {
                        new TokenSyncModel
                        {
                            Token = localToken ?? new TokenModel { Id = tokenId },
                            DeletedToken = localToken != null,
                            GetMode = TokenGetMode.All
                        }
                    };

                    // a token that needs the PIN stays in the queue until the cloud token page asks for the PIN
                    await _tokenSyncService.DownloadTokensIntheQueue(() => { }, null, null, false);
                }

                NotifyScreens(SafeIDConstants.TokenAdd);
            }
            catch (Exception e)
            {
                _loggerService.Error(Tag, e);
            }
        }

        private void NotifyScreens(string action)
        {
            _platformService.BeginInvokeOnMainThread(() =>
            {
                _platformService.NoticationActionCallback?.Invoke(action, true);
            });
        }
    }
}
