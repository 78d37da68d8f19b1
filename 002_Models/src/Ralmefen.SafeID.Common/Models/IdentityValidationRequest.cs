/*
 * Carries a code, an identity, a device UUID and a user id.
 */
namespace Ralmefen.SafeID.Common.Models
{
    public class IdentityValidationRequest
    {
        public string Code { get; set; }

        public string Identity { get; set; }

        public string DeviceUUID { get; set; }

        public int UserId { get; set; }
    }
}
