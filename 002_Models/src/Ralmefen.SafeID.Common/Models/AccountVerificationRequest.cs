/*
 * Carries an identity and its code along with the device's UUID, name, login code hash, push
 * notification id, device type and push service type.
 */
namespace Ralmefen.SafeID.Common.Models
{
    public class AccountVerificationRequest
    {
        public string Identity { get; set; }

        public string Code { get; set; }

        public string DeviceUUID { get; set; }

        public string DeviceLoginCodeHash { get; set; }

        public string DeviceName { get; set; }

        public string PushnotificationId { get; set; }

        public DeviceType DeviceType { get; set; }

        public PushType PushType { get; set; }
    }
}
