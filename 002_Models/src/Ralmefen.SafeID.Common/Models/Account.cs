/*
 * Holds an account's name, primary email, phone and device, its creation time as a long, an access
 * and refresh token pair, and a backup key hash with its revision number.
 */
namespace Ralmefen.SafeID.Common.Models
{
    public class Account
    {
        public int Id { get; set; }

        public int DeviceId { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string PrimaryEmailAddress { get; set; }

        public string PrimaryPhone { get; set; }

        public int PrimaryDeviceId { get; set; }

        public long CreatedTime { get; set; }

        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }

        public string BackupKeyHash { get; set; }

        public int BackupKeyRevision { get; set; }
    }
}
