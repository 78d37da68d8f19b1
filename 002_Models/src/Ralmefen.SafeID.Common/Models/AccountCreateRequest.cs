/*
 * Carries an identity with a device UUID and name, and a ContactType of email or phone.
 */
namespace Ralmefen.SafeID.Common.Models
{
    public class AccountCreateRequest
    {
        public string Identity { get; set; }

        public string DeviceUUID { get; set; }

        public string DeviceName { get; set; }

        public ContactType ContactType { get; set; }
    }
}
