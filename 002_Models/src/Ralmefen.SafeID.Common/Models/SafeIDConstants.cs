/*
 * Snake-case string constants naming token and device actions and a mandatory update, plus
 * ActionMessage and TokenId keys; as const fields their values are compiled into callers.
 */
namespace Ralmefen.SafeID.Common.Models
{
    public static class SafeIDConstants
    {
        public const string ActionMessage = "action_message";

        public const string TokenDelete = "token_delete";

        public const string TokenAdd = "token_add";

        public const string TokenUpdate = "token_update";

        public const string DeviceDelete = "device_delete";

        public const string MandatoryUpdate = "mandatory_update";

        public const string TokenId = "token_id";
    }
}
