using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ralmefen.SafeId.Base.Models;
using Ralmefen.SafeID.Common.Models;

namespace Ralmefen.SafeId.Base.Interfaces
{
    public interface ICacheDataService
    {
        void ClearCacheData();
        Task<bool> ShowDeleteTokenManualDownloadMessage();
        Task<string> GetAppHashedPin();
        Task<string> GetAccessToken();
        Task<string> GetAppMasterKey1();
        Task<string> GetAppMasterKey2();
        Task<string> GetAppLoginEncryptCheckKey1();
        Task<string> GetAppLoginEncryptCheckKey2();
        Task<string> GetAppBackupMasterKey1();
        Task<string> GetAppBackupMasterKey2();
        Task<string> GetAppLoginType();
        Task<bool> GetBiometricAuthSetup();
        bool GetCanSupportLocalAuthentication();
        string GetBioLoginType();
        Task<Account> GetUser();
        Task<bool> GetOnlineAccountSkip();
        bool DoesTokenMergeCheckRequired();
        void TokenMergeTimeUpdate(bool mergeDone);
        Task<bool> IsBackupKeyCancelled();
        bool IsPendingTimelySync();
        void SetIsPendingTimelySync(bool clear);
        Task<AnalyticsSettings> GetAnalyticsSettings();
        Task<RemoteCacheItem<TokenCache>> GetRemoteTokensList();
        Task<bool> SaveKeyValue(string key, string value, bool isRemove = false, long expiryTime = 0);
        void ClearTokenCache();
        Task<List<TokenModel>> GetTokenList(bool getDeletes = false);
        TokenModel GetTokenById(Guid id);
        void SetDecryptedData(TokenModel token, bool decrypted);
        Task<bool> AddToken(TokenModel token, string decryptedSecret, string decryptedHostSecret);
        Task<bool> DeleteToken(Guid tokenId, bool isLocalDelete, bool removeFromDb = false, bool synced = false);
        Task<bool> DeleteTokenList();
        Task<bool> DeleteCloudTokenList();
        Task<bool> EditTokenNameData(TokenModel token);
        Task<bool> EditTokenGeneralData(TokenModel token);
        Task<long> EditTokenRuntimeData(TokenModel token, bool updateCounter);
        Task<bool> EditTokenRuntimeDataHostCounter(TokenModel token);
        Task<bool> UpdateTokenBackupData(TokenModel token);
        Task<bool> PrepareAllTokensForSync();
        Task<bool> SaveTokenFromRemote(TokenSyncModel item);
        Task<bool> CleanRemoteDataOnUnauthorize();
    }
}
