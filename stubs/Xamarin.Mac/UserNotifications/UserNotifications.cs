// A plain stand-in for Apple's API: UserNotifications' UNUserNotificationCenter. There is no push service
// here: a request for authorisation is answered no.
using System;
using Foundation;

namespace UserNotifications
{
    [Flags]
    public enum UNAuthorizationOptions
    {
        Badge = 1,
        Sound = 2,
        Alert = 4,
    }

    public interface IUNUserNotificationCenterDelegate
    {
    }

    public class UNUserNotificationCenterDelegate : NSObject, IUNUserNotificationCenterDelegate
    {
        public UNUserNotificationCenterDelegate()
        {
        }
    }

    public class UNUserNotificationCenter : NSObject
    {
        private static readonly UNUserNotificationCenter _current = new UNUserNotificationCenter();

        private UNUserNotificationCenter()
        {
        }

        public static UNUserNotificationCenter Current => _current;

        public IUNUserNotificationCenterDelegate Delegate { get; set; }

        public void RequestAuthorization(UNAuthorizationOptions options, Action<bool, NSError> completionHandler)
        {
            completionHandler(false, null);
        }
    }
}
