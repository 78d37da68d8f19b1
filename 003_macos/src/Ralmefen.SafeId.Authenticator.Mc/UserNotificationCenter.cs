/*
 * Supplies a user notification center delegate that overrides no callbacks and keeps no state.
 */
using UserNotifications;

using AppKit;
using Foundation;

namespace Ralmefen.SafeId.Authenticator.Mc
{
	public class UserNotificationCenter : UNUserNotificationCenterDelegate
	{
		public UserNotificationCenter()
		{
		}
	}
}
