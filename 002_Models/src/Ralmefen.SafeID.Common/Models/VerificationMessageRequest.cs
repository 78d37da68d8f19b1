/*
 * Carries an identity with a device UUID and name for a verification message.
 */
namespace Ralmefen.SafeID.Common.Models
{
    public class VerificationMessageRequest
    {
        public string Identity { get; set; }

        public string DeviceUUID { get; set; }

        public string DeviceName { get; set; }
    }
}
