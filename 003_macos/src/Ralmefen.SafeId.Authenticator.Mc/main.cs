/*
 * Starts the Cocoa application and defines the app delegate that connects macOS menus, URL events
 * and push notifications to a shared platform service. The delegate's constructor registers the
 * Mac service implementations with Autofac and hands the builder to BaseAppNavigation. It then
 * resolves the PlatformService singleton and installs two callbacks on it: an idle-time probe and
 * a menu rebuild handler. Menu actions send command strings, with a Guid, int or string id, to
 * callbacks that other code sets on that service, and skip the call when the callback is null. At
 * launch the URL handler is installed first; notification permission is then requested, and if
 * granted remote pushes are registered, with the token and payloads passed to the notification
 * manage service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using AppKit;
using Autofac;
using Ralmefen.SafeId.Authenticator.Mc.Models;
using Ralmefen.SafeId.Authenticator.Mc.Services;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Models;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.ViewModels;
using Ralmefen.SafeID.Common.Models;
using Foundation;
using ObjCRuntime;
using UserNotifications;

namespace Ralmefen.SafeId.Authenticator.Mc
{
    static class MainClass
    {
        static void Main(string[] args)
        {
            // Init prepares the native runtime and must come before Main, which starts the
            // application with the given arguments.
            NSApplication.Init();
            NSApplication.Main(args);
        }
    }
}

namespace Ralmefen.SafeId.Authenticator.Mc
{
    /// <summary>
    /// Register exposes this class to Objective-C under the name "AppDelegate", so the menu and
    /// application nib can bind its Action methods and Outlet properties.
    /// </summary>
    [Register("AppDelegate")]
    public class AppDelegate : NSApplicationDelegate
    {
        /// <summary>
        /// Resolved once in the constructor and shared by every menu action; the cast on resolution
        /// only works because PlatformService is the type registered for IPlatformService.
        /// </summary>
        private readonly PlatformService _platformService;

        /// <summary>
        /// The platform registrations must be on the builder before it goes to
        /// BaseAppNavigation.BaseRegisterServices, because services are resolved through
        /// BaseAppNavigation right afterwards.
        /// </summary>
        public AppDelegate()
        {
            var builder = new ContainerBuilder();
            builder.RegisterType<DeviceService>().As<IDeviceService>().SingleInstance();
            builder.RegisterType<MacLoggerService>().As<ILoggerService>().SingleInstance();
            builder.RegisterType<NotificationManageService>().As<INotificationManageService>().SingleInstance();
            builder.RegisterType<FileReaderService>().As<IFileReaderService>().SingleInstance();
            builder.RegisterType<PlatformService>().As<IPlatformService>().SingleInstance();
            builder.RegisterType<CodeScanService>().As<ICodeScanService>().SingleInstance();
            builder.RegisterType<AnalyticsService>().As<IAnalyticsService>().SingleInstance();
            builder.RegisterType<LocalAuthenticateService>().As<ILocalAuthenticateService>().SingleInstance();
            builder.RegisterType<EncryptionKeyService>().As<IEncryptionKeyService>().SingleInstance();
            builder.RegisterType<HardCodedSettingsProd>().As<IHardCodedSettings>().SingleInstance();
            BaseAppNavigation.BaseRegisterServices(builder, true);
            // SingleInstance means this is the same PlatformService object that the rest of the
            // app resolves, so the callbacks set below are the ones that code sees.
            _platformService = (PlatformService) BaseAppNavigation.Resolve<IPlatformService>();
            // Returns whole seconds since the most recent left click, right click or key press by
            // taking the smallest of the three ages. Example: 12.7, 300.0 and 4.2 seconds give
            // 4.2, which the int cast truncates to 4. Any exception from the native call gives 0,
            // the same as input happening right now.
            _platformService.LastEventTimeCallback = (() =>
            {
                try
                {
                    var sinceLeftMouseDown = CGEventSourceSecondsSinceLastEventType(0, 1);
                    var sinceRightMouseDown = CGEventSourceSecondsSinceLastEventType(0, 3);
                    var sinceKeyDown = CGEventSourceSecondsSinceLastEventType(0, 10);

                    return (int) Math.Min(Math.Min(sinceLeftMouseDown, sinceRightMouseDown), sinceKeyDown);
                }
                catch (Exception)
                {
                    return 0;
                }
            });
            // The global default holds "Dark" in dark appearance and is absent otherwise, so null
            // compares false and selects light; it is read only here, so a later appearance change
            // does not update ThemeId.
            var darkMode = NSUserDefaults.StandardUserDefaults.StringForKey("AppleInterfaceStyle") == "Dark";
            if (darkMode)
            {
                // ThemeId 1 means dark and 0 means light; the same value is copied to MacTheme at
                // the end of the constructor.
                ThemeId = 1;
                _platformService.AppUiSettings = new AppUiSettings() {DarkModeEnabled = true};
            }
            else
            {
                ThemeId = 0;
                _platformService.AppUiSettings = new AppUiSettings() {DarkModeEnabled = false};
            }

            // Other code calls this with a list of names to rebuild the Token menu; see
            // ControlMenuItemVisibility.
            _platformService.ControlMenuItemVisibilityCallback = ControlMenuItemVisibility;
            _platformService.MacTheme = ThemeId;
        }

        /// <summary>
        /// Binds the CoreGraphics function by absolute framework path; it returns the seconds since
        /// the last event of the given type as a double.
        /// </summary>
        [DllImport(
            "/System/Library/Frameworks/ApplicationServices.framework/Versions/A/Frameworks/CoreGraphics.framework/CoreGraphics",
            EntryPoint = "CGEventSourceSecondsSinceLastEventType")]
        private static extern double CGEventSourceSecondsSinceLastEventType(int stateID, uint eventType);

        /// <summary>
        /// Static so it can be read without the delegate instance; it is set only in the
        /// constructor.
        /// </summary>
        public static int ThemeId { get; private set; }

        public override void WillFinishLaunching(NSNotification notification)
        {
            // Installed before launching finishes so a get-URL event that arrives during launch is
            // not missed; the selector string must match the Export on HandleGetURLEvent exactly,
            // or the event has no receiver.
            NSAppleEventManager.SharedAppleEventManager.SetEventHandler(this,
                new Selector("handleGetURLEvent:withReplyEvent:"), AEEventClass.Internet,
                AEEventID.GetUrl);
        }

        public override void DidFinishLaunching(NSNotification notification)
        {
            // The delegate is set before authorization is requested; the answer arrives later in
            // OnAuthorizationRequested.
            UNUserNotificationCenter.Current.Delegate = new UserNotificationCenter();
            UNUserNotificationCenter.Current.RequestAuthorization(UNAuthorizationOptions.Alert |
                                                                  UNAuthorizationOptions.Badge |
                                                                  UNAuthorizationOptions.Sound,
                OnAuthorizationRequested);
        }

        public override void WillTerminate(NSNotification notification)
        {
        }

        [Action("ListModeClick:")]
        public void ListModeClick(NSObject sender)
        {
            // This and the similar menu actions below send a fixed command with Guid.Empty,
            // meaning no particular token, and do nothing until other code sets MenuClickCallback.
            _platformService.MenuClickCallback?.Invoke("listmode", Guid.Empty);
        }

        [Action("GridModeClick:")]
        public void GridModeClick(NSObject sender)
        {
            _platformService.MenuClickCallback?.Invoke("gridmode", Guid.Empty);
        }

        [Action("AddTokenClick:")]
        public void AddTokenClick(NSObject sender)
        {
            _platformService.MenuClickCallback?.Invoke("addtoken", Guid.Empty);
        }

        [Action("ViewBackupKey:")]
        public void ViewBackupKey(NSObject sender)
        {
            _platformService.MenuClickCallback?.Invoke("view_backup_key", Guid.Empty);
        }

        [Action("ResetBackupKey:")]
        public void ResetBackupKey(NSObject sender)
        {
            _platformService.MenuClickCallback?.Invoke("reset_backup_key", Guid.Empty);
        }

        [Action("ResetSafeIDData:")]
        public void ResetSafeIDData(NSObject sender)
        {
            // Unlike the other menu items, reset goes straight to its view model instead of
            // through MenuClickCallback, and the navigation task is not awaited.
            _platformService.NavigateToAsync(typeof(MacOnlyAppResetNavVM));
        }

        [Action("LockApp:")]
        public void LockApp(NSObject sender)
        {
            _platformService.MenuClickCallback?.Invoke("lock", Guid.Empty);
        }

        // Invoked when the menu item in clicked
        [Action("ViewToken:")]
        public void ViewToken(NSObject sender)
        {
            _platformService.MenuClickCallback?.Invoke("view", Guid.Empty);
        }

        [Action("AddIdentity:")]
        public void AddIdentity(NSObject sender)
        {
            _platformService.MenuClickCallback?.Invoke("add_identity", Guid.Empty);
        }

        // Invoked when the menu item in clicked
        [Action("EditToken:")]
        public void EditToken(NSObject sender)
        {
            _platformService.MenuClickCallback?.Invoke("edit", Guid.Empty);
        }

        // Invoked when the menu item in clicked
        [Action("DeleteToken:")]
        public void DeleteToken(NSObject sender)
        {
            _platformService.MenuClickCallback?.Invoke("delete", Guid.Empty);
        }

        [Action("AboutSafeIDView:")]
        public async void AboutSafeIDView(NSObject sender)
        {
            // About and Settings also navigate straight to their view models, awaiting the
            // navigation inside an async void handler.
            await _platformService.NavigateToAsync(typeof(AboutSafeIdViewModel));
        }

        [Action("OpenSettings:")]
        public async void OpenSettings(NSObject sender)
        {
            await _platformService.NavigateToAsync(typeof(SettingsHomeViewModel));
        }

        [Action("viewMenuItem:")]
        public void ViewMenuItem(NSMenuItem menuItem)
        {
            // Per-token context menu: Identifier holds the token Guid and Tag picks the command, 0
            // view, 1 edit, 2 delete, 3 zoom. Example: Tag 1 with a valid Guid sends ("edit", id).
            // An identifier that is not a Guid, or any other tag, does nothing.
            if (!Guid.TryParse(menuItem.Identifier, out var id)) return;
            switch (menuItem.Tag)
            {
                case 0:
                    _platformService.MenuClickCallback?.Invoke("view", id);
                    break;
                case 1:
                    _platformService.MenuClickCallback?.Invoke("edit", id);
                    break;
                case 2:
                    _platformService.MenuClickCallback?.Invoke("delete", id);
                    break;
                case 3:
                    _platformService.MenuClickCallback?.Invoke("zoom", id);
                    break;
            }
        }

        [Action("mytokenMenuItem:")]
        public void MytokenMenuItem(NSMenuItem menuItem)
        {
            // Same pattern for the user's own tokens but sent to MyTokenMenuClickCallback, with
            // tags 0 to 4 mapping to upload, download, view, edit and delete.
            if (!Guid.TryParse(menuItem.Identifier, out var id)) return;
            switch (menuItem.Tag)
            {
                case 0:
                    _platformService.MyTokenMenuClickCallback?.Invoke("upload", id);
                    break;
                case 1:
                    _platformService.MyTokenMenuClickCallback?.Invoke("download", id);
                    break;
                case 2:
                    _platformService.MyTokenMenuClickCallback?.Invoke("view", id);
                    break;
                case 3:
                    _platformService.MyTokenMenuClickCallback?.Invoke("edit", id);
                    break;
                case 4:
                    _platformService.MyTokenMenuClickCallback?.Invoke("delete", id);
                    break;
            }
        }
        
        [Action("userDeviceMenuItem:")]
        public void UserDeviceMenuItem(NSMenuItem menuItem)
        {
            // Device ids are integers: Identifier "42" with Tag 2 sends ("delete", 42), while Tag
            // 1 sends make_primary; other tags, including 0, and non-numeric identifiers do
            // nothing.
            if (!int.TryParse(menuItem.Identifier, out var id)) return;
            switch (menuItem.Tag)
            {
                case 1:
                    _platformService.UserDeviceMenuClickCallback?.Invoke("make_primary", id);
                    break;
                case 2:
                    _platformService.UserDeviceMenuClickCallback?.Invoke("delete", id);
                    break;
            }
        }

        [Action("userIdentityMenuItem:")]
        public void UserIdentityMenuItem(NSMenuItem menuItem)
        {
            // Identity ids are passed on as the raw Identifier string; only tags 0 (verify), 2
            // (make_primary) and 3 (delete) act, and tag 1 or any other tag returns.
            if (string.IsNullOrEmpty(menuItem.Identifier)) return;
            switch (menuItem.Tag)
            {
                case 0:
                    _platformService.UserIdentityMenuClickCallback?.Invoke("verify", menuItem.Identifier);
                    break;
                case 2:
                    _platformService.UserIdentityMenuClickCallback?.Invoke("make_primary", menuItem.Identifier);
                    break;
                case 3:
                    _platformService.UserIdentityMenuClickCallback?.Invoke("delete", menuItem.Identifier);
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Becomes true only after every localized title is set; if TextProvider throws partway, it
        /// stays false and the next call sets all titles again.
        /// </summary>
        private bool _menuTextModified = false;
        /// <summary>
        /// Each call rebuilds the Token menu from scratch: titles are localized once, three items
        /// are hidden, EditMenu is emptied and refilled in the order of names, and named items are
        /// shown again. Example: ["view", "lock"] gives a menu of Add token then View, shows Lock,
        /// and leaves My Account and the identities item hidden.
        /// </summary>
        private void ControlMenuItemVisibility(bool show, List<string> names)
        {
            if (!_menuTextModified)
            {
                try
                {
                    ListModeMenuItem.Title = TextProvider.GetValue("list_mode");
                    NewTokenMenuItem.Title = TextProvider.GetValue("add_token");
                    GridModeMenuItem.Title = TextProvider.GetValue("grid_mode");
                    ViewTokenMenuItem.Title = TextProvider.GetValue("view");
                    EditTokenMenuItem.Title = TextProvider.GetValue("edit");
                    DeleteTokenMenuItem.Title = TextProvider.GetValue("delete");
                    LockAppMenuItem.Title = TextProvider.GetValue("lock");
                    ResetAppMenuItem.Title = TextProvider.GetValue("reset_app");
                    SettingsMenuItem.Title = TextProvider.GetValue("settings");
                    EditMenu.Title = TextProvider.GetValue("token");
                    
                    ViewBackupKeyMenuItem.Title = TextProvider.GetValue("view_backup_key");
                    ResetBackupKeyMenuItem.Title = TextProvider.GetValue("reset_backup_key");
                    MyAccountMenu.Title = TextProvider.GetValue("my_account");
                    MyIdentityMenu.Title = TextProvider.GetValue("user_identities");
                    AddIdentityMenuItem.Title = TextProvider.GetValue("add_identity");
                    
                    _menuTextModified = true;
                }
                catch (Exception)
                {
                }
            }
            // Hiding first means an item stays visible only if this call names it; these three are
            // shown or hidden and never added to EditMenu.
            LockAppMenuItem.Hidden = true;
            MyAccountMenuItem.Hidden = true;
            MyIdentityMenuItem.Hidden = true;

            // An empty names list leaves the menu completely empty, without even the add item;
            // names not listed in the switch are ignored.
            EditMenu.RemoveAllItems();
            if(names.Count > 0)
                EditMenu.AddItem(NewTokenMenuItem);

            foreach (var n in names)
            {
                switch (n)
                {
                    case "listmode":
                        EditMenu.AddItem(ListModeMenuItem);
                        break;
                    case "gridmode":
                        EditMenu.AddItem(GridModeMenuItem);
                        break;
                    case "view":
                        EditMenu.AddItem(ViewTokenMenuItem);
                        break;
                    case "edit":
                        EditMenu.AddItem(EditTokenMenuItem);
                        break;
                    case "delete":
                        EditMenu.AddItem(DeleteTokenMenuItem);
                        break;
                    case "lock":
                        LockAppMenuItem.Hidden = false;
                        break;
                    case "my_account":
                        MyAccountMenuItem.Hidden = false;
                        break;
                    case "my_identities":
                        MyIdentityMenuItem.Hidden = false;
                        break;
                }
            }
        }
        
        [Export("handleGetURLEvent:withReplyEvent:")]
        void HandleGetURLEvent(NSAppleEventDescriptor descriptor, NSAppleEventDescriptor replyEvent)
        {
            var directObjectCode = "----";
            // Packs the four characters big-endian into a four-character event code; each '-' is
            // 0x2D, giving 0x2D2D2D2D for the direct-object parameter that holds the URL.
            var keyDirectObject = ((uint)directObjectCode[0] << 24) | ((uint)directObjectCode[1] << 16) | ((uint)directObjectCode[2] << 8) | directObjectCode[3];
            // Parse the event
            var url = descriptor.ParamDescriptorForKeyword(keyDirectObject).StringValue;

            // Serializes URL events so each one's navigation and key check finish before the next
            // starts; the resolve below covers the case where the field is null.
            lock (this)
            {
                var platformService = _platformService ??
                                      (PlatformService) BaseAppNavigation.Resolve<IPlatformService>();

                // The URL is always handed to the platform service first; a null or empty
                // encryption key sends the user to the login view, otherwise the deeplink callback
                // is invoked.
                platformService.NavigateToUrl(url);
                var encryptionSvc = BaseAppNavigation.Resolve<IEncryptionService>();
                if (string.IsNullOrEmpty(encryptionSvc.GetKey()))
                {
                    platformService.NavigateToOnUI(typeof(LoginAppViewModel));
                }
                else
                {
                    platformService.OpenDeeplinkCallback?.Invoke();
                }
                // Brings the app forward after every URL event, whichever branch ran.
                RestoreWindow();
            }
        }

        /// <summary>
        /// Only one step runs: with no main window the app is activated, a minimized window is
        /// restored, and a window that is not key but can be is made key and ordered front; an
        /// already key window is left as is.
        /// </summary>
        void RestoreWindow()
        {
            if (NSApplication.SharedApplication.MainWindow == null)
            {
                NSApplication.SharedApplication?.ActivateIgnoringOtherApps(true);
            }
            else if (NSApplication.SharedApplication.MainWindow.IsMiniaturized)
            {
                NSApplication.SharedApplication.MainWindow.Deminiaturize(this);
            }
            else if (!NSApplication.SharedApplication.MainWindow.IsKeyWindow &&
                     NSApplication.SharedApplication.MainWindow.CanBecomeKeyWindow)
            {
                NSApplication.SharedApplication.MainWindow.MakeKeyAndOrderFront(this);
            }
        }

        public override void RegisteredForRemoteNotifications(NSApplication application, NSData deviceToken)
        {
            try
            {
                // BitConverter gives dash-separated hex such as "AB-01-FF", and removing the
                // dashes gives "AB01FF".
                var token = BitConverter.ToString(deviceToken.ToArray()).Replace("-", "");
                // The token is saved under PushDeviceToken before it is sent; any exception is
                // logged and not rethrown, so launch continues.
                NSUserDefaults.StandardUserDefaults.SetString(token, "PushDeviceToken");
                BaseAppNavigation.Resolve<INotificationManageService>()
                    .UpdatePushToken(token, DeviceType.Mac, PushType.Apple);
            }
            catch (Exception e)
            {
                BaseAppNavigation.Resolve<ILoggerService>().Error("RegisteredForRemoteNotifications", e);
            }
        }

        public override void FailedToRegisterForRemoteNotifications(NSApplication application, NSError error)
        {
        }

        public override void ReceivedRemoteNotification(NSApplication application, NSDictionary userInfo)
        {
            // Payloads without ActionMessage, or with an unrecognized message, are ignored; add
            // and delete read the token id from TokenId, while device delete needs no id.
            if (userInfo.ContainsKey((NSString) SafeIDConstants.ActionMessage))
            {
                var notificationManage = BaseAppNavigation.Resolve<INotificationManageService>();
                var message = (NSString) userInfo[SafeIDConstants.ActionMessage];
                if ((string) message == SafeIDConstants.TokenAdd)
                {
                    var id = (NSString) userInfo[SafeIDConstants.TokenId];
                    notificationManage.AddToken((string) id);
                }
                else if ((string) message == SafeIDConstants.TokenDelete)
                {
                    var id = (NSString) userInfo[SafeIDConstants.TokenId];
                    notificationManage.DeleteToken((string) id);
                }
                else if ((string) message == SafeIDConstants.DeviceDelete)
                {
                    notificationManage.DeleteDevice();
                }
            }
        }

        /// <summary>
        /// Outlet properties are filled when the menu nib loads; ControlMenuItemVisibility sets
        /// their titles and rebuilds EditMenu from them.
        /// </summary>
        [Outlet]
        AppKit.NSMenuItem AddIdentityMenuItem { get; set; }

        [Outlet]
        AppKit.NSMenuItem DeleteTokenMenuItem { get; set; }

        [Outlet]
        AppKit.NSMenu EditMenu { get; set; }

        [Outlet]
        AppKit.NSMenuItem EditTokenMenuItem { get; set; }

        [Outlet]
        AppKit.NSMenuItem GridModeMenuItem { get; set; }

        [Outlet]
        AppKit.NSMenuItem ListModeMenuItem { get; set; }

        [Outlet]
        AppKit.NSMenuItem LockAppMenuItem { get; set; }

        [Outlet]
        AppKit.NSMenu MainMenu { get; set; }

        [Outlet]
        AppKit.NSMenu MyAccountMenu { get; set; }

        [Outlet]
        AppKit.NSMenuItem MyAccountMenuItem { get; set; }

        [Outlet]
        AppKit.NSMenu MyIdentityMenu { get; set; }

        [Outlet]
        AppKit.NSMenuItem MyIdentityMenuItem { get; set; }

        [Outlet]
        AppKit.NSMenuItem NewTokenMenuItem { get; set; }
        
        [Outlet]
        AppKit.NSMenuItem ResetAppMenuItem { get; set; }

        [Outlet]
        AppKit.NSMenuItem ResetBackupKeyMenuItem { get; set; }

        [Outlet]
        AppKit.NSMenuItem SettingsMenuItem { get; set; }

        [Outlet]
        AppKit.NSMenuItem ViewBackupKeyMenuItem { get; set; }

        [Outlet]
        AppKit.NSMenuItem ViewTokenMenuItem { get; set; }

        /// <summary>
        /// Disposes each outlet that is set and clears it, so a later null check skips it.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (AddIdentityMenuItem != null)
            {
                AddIdentityMenuItem.Dispose();
                AddIdentityMenuItem = null;
            }

            if (DeleteTokenMenuItem != null)
            {
                DeleteTokenMenuItem.Dispose();
                DeleteTokenMenuItem = null;
            }

            if (EditMenu != null)
            {
                EditMenu.Dispose();
                EditMenu = null;
            }

            if (EditTokenMenuItem != null)
            {
                EditTokenMenuItem.Dispose();
                EditTokenMenuItem = null;
            }

            if (GridModeMenuItem != null)
            {
                GridModeMenuItem.Dispose();
                GridModeMenuItem = null;
            }

            if (ListModeMenuItem != null)
            {
                ListModeMenuItem.Dispose();
                ListModeMenuItem = null;
            }
            
            if (LockAppMenuItem != null)
            {
                LockAppMenuItem.Dispose();
                LockAppMenuItem = null;
            }

            if (MainMenu != null)
            {
                MainMenu.Dispose();
                MainMenu = null;
            }

            if (MyAccountMenu != null)
            {
                MyAccountMenu.Dispose();
                MyAccountMenu = null;
            }

            if (MyAccountMenuItem != null)
            {
                MyAccountMenuItem.Dispose();
                MyAccountMenuItem = null;
            }

            if (MyIdentityMenu != null)
            {
                MyIdentityMenu.Dispose();
                MyIdentityMenu = null;
            }

            if (MyIdentityMenuItem != null)
            {
                MyIdentityMenuItem.Dispose();
                MyIdentityMenuItem = null;
            }

            if (NewTokenMenuItem != null)
            {
                NewTokenMenuItem.Dispose();
                NewTokenMenuItem = null;
            }

            if (ResetBackupKeyMenuItem != null)
            {
                ResetBackupKeyMenuItem.Dispose();
                ResetBackupKeyMenuItem = null;
            }

            if (SettingsMenuItem != null)
            {
                SettingsMenuItem.Dispose();
                SettingsMenuItem = null;
            }

            if (ViewBackupKeyMenuItem != null)
            {
                ViewBackupKeyMenuItem.Dispose();
                ViewBackupKeyMenuItem = null;
            }

            if (ViewTokenMenuItem != null)
            {
                ViewTokenMenuItem.Dispose();
                ViewTokenMenuItem = null;
            }
            
            if (ResetAppMenuItem != null)
            {
                ResetAppMenuItem.Dispose();
                ResetAppMenuItem = null;
            }
        }

        private void OnAuthorizationRequested(bool result, NSError error)
        {
            // Runs only when permission is granted, and the error is not read; registration is
            // moved to the main thread because this completion may arrive on another thread, and
            // its result comes back in RegisteredForRemoteNotifications or
            // FailedToRegisterForRemoteNotifications.
            if (result)
                InvokeOnMainThread(() =>
                {
                    NSApplication.SharedApplication.RegisterForRemoteNotificationTypes(
                        NSRemoteNotificationType.Alert |
                        NSRemoteNotificationType.Badge |
                        NSRemoteNotificationType.Sound);
                });
        }

        public override bool ApplicationShouldTerminateAfterLastWindowClosed(NSApplication sender)
        {
            // Closing the last window quits the application.
            return true;
        }
    }
}
