/*
 * A user's device record: UUID, a DeviceIdHash with its Salt, name, platform and push service
 * details, the primary flag, and verification state made of a code, its expiry time and a try
 * count. Three timestamps record creation, last update and last activity.
 */
using System;

namespace Ralmefen.SafeID.Common.Models
{
    public class UserDevice : UserBaseModel
    {
        public int Id { get; set; }

        public string DeviceUUID { get; set; }

        public string DeviceIdHash { get; set; }

        public string Salt { get; set; }

        public string DeviceName { get; set; }

        public string PushNotificationId { get; set; }

        public DeviceType DeviceType { get; set; }

        public PushType PushType { get; set; }

        public bool Verified { get; set; }

        public int VerificationTries { get; set; }

        public string VerificationCode { get; set; }

        public DateTimeOffset VerificationCodeExpireTime { get; set; }

        public bool IsPrimary { get; set; }

        public DateTimeOffset CreatedTime { get; set; }

        public DateTimeOffset LastUpdatedTime { get; set; }

        public DateTimeOffset LastActiveTime { get; set; }
    }
}
