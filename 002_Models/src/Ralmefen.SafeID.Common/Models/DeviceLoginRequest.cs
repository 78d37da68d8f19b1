/*
 * Carries user and device ids together with a DeviceIdHash string for a device login.
 */
namespace Ralmefen.SafeID.Common.Models
{
    public class DeviceLoginRequest
    {
        public int UserId { get; set; }

        public int DeviceId { get; set; }

        public string DeviceIdHash { get; set; }
    }
}
