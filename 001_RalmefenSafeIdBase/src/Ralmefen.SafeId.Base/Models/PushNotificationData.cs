/*
 * Holds a push identifier, the push and device types, and a separately stored submitted push
 * identifier.
 */
using Ralmefen.SafeID.Common.Models;

namespace Ralmefen.SafeId.Base.Models
{
    public class PushNotificationData
    {
        public string PushId { get; set; }
        public PushType PushType { get; set; }
        public DeviceType DeviceType { get; set; }
        public string SubmitedPushId { get; set; }
    }
}
