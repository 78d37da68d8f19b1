/*
 * Declares the local store: key/value pairs with optional expiry, token records and their sync
 * state, per-account preferences, policy items, and a vault of KeyModel entries grouped by account
 * id. Every member except LocalDbPath is asynchronous, and most of them return Task<bool>.
 */
using Ralmefen.SafeId.Base.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ralmefen.SafeId.Base.Interfaces
{
    public interface ILocalDatabaseService
    {
        string LocalDbPath();
        Task<bool> DeleteSQLiteDatabase();
        /// <summary>
        /// Both expiry arguments are optional, so a call with only a key and a value passes an
        /// expiryTime of 0 and an isExpire of false.
        /// </summary>
        Task<bool> AddKeyValuePair(string key, string value, long expiryTime = 0, bool isExpire = false);
        Task<bool> RemoveKeyValuePair(string key);
        Task<KeyValue> GetKeyValueAsync(string key);

        Task<bool> DnAddToken(TokenModel token);
        /// <summary>
        /// Besides the token id, deletion takes three flags: isLocalDelete must be given, while
        /// removeFromDb and synced default to false.
        /// </summary>
        Task<bool> DnDeleteToken(Guid tokenId, bool isLocalDelete, bool removeFromDb = false, bool synced = false);
        Task<bool> DnDeleteTokenList();
        Task<bool> DnDeleteCloudTokenList();
        Task<bool> DnCleanRemoteDataOnUnauthorize();
        Task<bool> DnEditTokenNameData(TokenModel token);
        Task<bool> DnEditTokenGeneralData(TokenModel token);
        /// <summary>
        /// Unlike the other token edits, this returns Task&lt;long&gt; rather than
        /// Task&lt;bool&gt;, and updateCounter is a required flag that the caller must choose on
        /// every call.
        /// </summary>
        Task<long> DnEditTokenRuntimeData(TokenModel token, bool updateCounter);
        Task<bool> DnEditTokenRuntimeDataHostCounter(TokenModel token);
        Task<bool> DnUpdateTokenBackupData(TokenModel token);
        Task<bool> DnPrepareAllTokensForSync();
        Task<bool> DnSaveTokenFromRemote(TokenSyncModel item);
        Task<bool> DnSaveTokenFromRemoteViaCacheService(TokenSyncModel item);
        Task<List<TokenModel>> DnGetTokenList(bool getDeletes = false);

        Task<bool> UpdatePreferenceItem(PreferenceItem cacheItem);
        Task<PreferenceItem> GetPreferenceItem(Guid accountId);

        Task DeleteEncryptedData();
        Task<bool> AddOrEditPolicyItem(PolicyItem model);
        Task DeletePolicyItem(string id);
        Task<List<PolicyItem>> GetPolicyItems();
        Task<PolicyItem> GetPolicyItem(Guid id);
        /// <summary>
        /// Takes the active and local policy sets as two strings in a single call.
        /// </summary>
        Task<bool> UpdateLocalAndActivePolicies(string activeString, string localString);

        Task<bool> AddItemToVault(KeyModel keyModel);
        Task<bool> AddAccountToVault(Guid accountId, List<KeyModel> keyModelItems);
        Task<bool> DeleteFromVault(Guid id);
        Task<bool> DeleteAccountFromVault(Guid accountId);
        Task<List<KeyModel>> GetAccountFromVault(Guid accountId);
    }
}
