/*
 * Declares token loading, syncing and queued downloading, which all share the same three callbacks
 * and an isTokenHome flag. It also covers single-token deletion and backup, a push token check,
 * emailing a backup key, and loading from cache and local storage together.
 */
using Ralmefen.SafeId.Base.ItemViewModels;
using Ralmefen.SafeId.Base.Models;
using Ralmefen.SafeID.Common.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ralmefen.SafeId.Base.Interfaces
{
    public interface ITokenSyncService
    {
        Task<Account> GetLocalUser(bool askForCloud);
        Task<bool> CheckServerBackupKey();
        /// <summary>
        /// The three callbacks are a no-argument action, one taking a TokenSyncItemViewModel and an
        /// object, and one taking the item list, a string and a bool; isTokenHome defaults to false
        /// here and in the next two methods.
        /// </summary>
        Task<List<TokenSyncItemViewModel>> LoadTokens(
            System.Action pinVerifyCallback,
            System.Action<TokenSyncItemViewModel, object> selectItemCallback,
            System.Action<List<TokenSyncItemViewModel>, string, bool> tokenReloadCallback,
            bool isTokenHome = false);

        Task<bool> SyncTokensAsync(
            System.Action pinVerifyCallback,
            System.Action<TokenSyncItemViewModel, object> selectItemCallback,
            System.Action<List<TokenSyncItemViewModel>, string, bool> tokenReloadCallback,
            bool isTokenHome = false);

        Task DownloadTokensIntheQueue(
            System.Action pinVerifyCallback,
            System.Action<TokenSyncItemViewModel, object> selectItemCallback,
            System.Action<List<TokenSyncItemViewModel>, string, bool> tokenReloadCallback,
            bool isTokenHome = false);

        
        Task<bool> DeleteToken(TokenModel token);
        /// <summary>
        /// Adds an updatePolicy flag that DeleteToken does not have.
        /// </summary>
        Task<bool> DeleteTokenAndUpdateCache(TokenModel token, bool updatePolicy);
        Task<bool> BackupTokenAndUpdateLocal(TokenModel token);
        Task<bool> BackupToken(TokenModel token);
        Task CheckAndUpdatePushToken();

        Task<bool> EmailBackupKey(string key);
        /// <summary>
        /// Takes only the item selection callback and returns the item list together with a string
        /// named time as a tuple.
        /// </summary>
        Task<(List<TokenSyncItemViewModel> list, string time)> 
            LoadTokensFromCacheAndLocal(System.Action<TokenSyncItemViewModel, object> selectItemCallback);
    }
}
