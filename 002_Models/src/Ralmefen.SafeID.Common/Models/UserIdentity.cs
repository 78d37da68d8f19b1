/*
 * A user's identity string typed by IdType, with its validated flag, validation code, expiry and
 * try count, the primary flag, a last update time, and the UUID and name of the requesting device.
 */
using System;

namespace Ralmefen.SafeID.Common.Models
{
    public class UserIdentity : UserBaseModel
    {
        public int Id { get; set; }

        public string Identity { get; set; }

        public bool Validated { get; set; }

        public IdType IdType { get; set; }

        public string ValidationCode { get; set; }

        public DateTimeOffset ValidationCodeExpireTime { get; set; }

        public DateTimeOffset LastUpdatedTime { get; set; }

        public int VerificationTries { get; set; }

        public bool IsPrimary { get; set; }

        public string VerifyRequestDeviceUUID { get; set; }

        public string DeviceName { get; set; }
    }
}
