/*
 * Lists two settings actions: adding a token and syncing tokens.
 */
namespace Ralmefen.SafeId.Base.Models
{
    public enum SettingsActionType
    {
        AddToken,
        SyncTokens
    }
}
