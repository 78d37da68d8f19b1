// A plain stand-in for Apple's API: AppKit's NSApplication and NSApplicationDelegate. Main creates the class
// registered as "AppDelegate", makes it the application's delegate, tells it that the application will
// finish and did finish launching, and returns: there is no event loop here.
using System;
using System.Linq;
using System.Reflection;
using Foundation;

namespace AppKit
{
    public class NSApplication : NSResponder
    {
        private static readonly object _sharedLock = new object();
        private static NSApplication _sharedApplication;

        // Made on first use, as in AppKit.
        public static NSApplication SharedApplication
        {
            get
            {
                lock (_sharedLock)
                {
                    if (_sharedApplication == null)
                    {
                        _sharedApplication = new NSApplication();
                    }
                    return _sharedApplication;
                }
            }
        }

        public NSApplicationDelegate Delegate { get; set; }

        // There are no windows here.
        public NSWindow KeyWindow => null;

        public NSWindow MainWindow => null;

        public static void Init()
        {
            _ = SharedApplication;
        }

        public static void Main(string[] args)
        {
            Init();
            var type = FindRegisteredType("AppDelegate");
            if (type == null)
            {
                throw new InvalidOperationException("No class is registered as \"AppDelegate\".");
            }
            var appDelegate = (NSApplicationDelegate)Activator.CreateInstance(type);
            SharedApplication.Delegate = appDelegate;
            appDelegate.WillFinishLaunching(new NSNotification());
            appDelegate.DidFinishLaunching(new NSNotification());
        }

        // The program's own assembly first, then every other loaded one.
        private static Type FindRegisteredType(string name)
        {
            var entry = Assembly.GetEntryAssembly();
            var assemblies = AppDomain.CurrentDomain.GetAssemblies().OrderBy(a => a == entry ? 0 : 1);
            foreach (var assembly in assemblies)
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                var type = types.FirstOrDefault(t => t.GetCustomAttribute<RegisterAttribute>(false)?.Name == name);
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }

        public void ActivateIgnoringOtherApps(bool flag)
        {
        }

        // No push service here: nothing is registered.
        public void RegisterForRemoteNotificationTypes(NSRemoteNotificationType types)
        {
        }
    }

    public class NSApplicationDelegate : NSObject
    {
        public NSApplicationDelegate()
        {
        }

        public virtual void WillFinishLaunching(NSNotification notification)
        {
        }

        public virtual void DidFinishLaunching(NSNotification notification)
        {
        }

        public virtual void WillTerminate(NSNotification notification)
        {
        }

        public virtual bool ApplicationShouldTerminateAfterLastWindowClosed(NSApplication sender)
        {
            return false;
        }

        public virtual void RegisteredForRemoteNotifications(NSApplication application, NSData deviceToken)
        {
        }

        public virtual void FailedToRegisterForRemoteNotifications(NSApplication application, NSError error)
        {
        }

        public virtual void ReceivedRemoteNotification(NSApplication application, NSDictionary userInfo)
        {
        }
    }
}
