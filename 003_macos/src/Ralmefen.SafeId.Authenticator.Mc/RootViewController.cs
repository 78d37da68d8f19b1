/*
 * Hosts the main content area and routes navigation: when the platform service calls
 * NavigationChanged with a view-model type, it picks the matching storyboard segue, toolbar button
 * visibility and window title. The constructor registers NavigationChanged with the shared
 * platform service. WindowController supplies the toolbar items after the window loads. On its
 * first load, ViewDidLoad runs startup (language, settings, text, UI style and policy) and then
 * asks for the login view model; on later loads it performs the login segue directly. GoBack,
 * GoHome and SyncClick pass toolbar clicks on to the platform service.
 */
using System;

using AppKit;
using Foundation;
using System.Globalization;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.ViewModels;
using Ralmefen.SafeId.Base.Models;

namespace Ralmefen.SafeId.Authenticator.Mc
{
    public partial class RootViewController : NSViewController
    {
        /// <summary>
        /// These toolbar items are not outlets of this controller; WindowController.WindowDidLoad
        /// assigns them, and NavigationChanged dereferences their View without null checks.
        /// </summary>
        public NSToolbarItem BackButton { get; set; }
        public NSToolbarItem ViewTitle { get; set; }
        public NSToolbarItem HomeButton { get; set; }
        public NSToolbarItem SyncButton { get; set; }
        public NSView MainContent { get => RootView; }

        Services.PlatformService _platformService;
        Base.Interfaces.IEncryptionService _encryptionService;
        public RootViewController(IntPtr handle) : base(handle)
        {
            _platformService = (Services.PlatformService)Base.Services.BaseAppNavigation.Resolve<Base.Interfaces.IPlatformService>();
            // Registered in the constructor, so navigation requested during the asynchronous
            // startup in ViewDidLoad already reaches this controller.
            _platformService.NavigationChangedCallback = NavigationChanged;
            _encryptionService = Base.Services.BaseAppNavigation.Resolve<Base.Interfaces.IEncryptionService>();
        }

        public override async void ViewDidLoad()
        {
            base.ViewDidLoad();

            // AppInitialized is stored on the shared platform service, not on this controller, so
            // any later load skips startup and goes straight to the login segue.
            if (_platformService.AppInitialized)
            {
                PerformSegue("LoginViewSegue", this);
                return;
            }

            // Set before the first await, so a load that happens while the setup below is still
            // running takes the early-return branch instead of repeating startup.
            this._platformService.AppInitialized = true;
            // These callbacks reach the toolbar items through this instance, so they only work
            // once WindowController has assigned HomeButton and SyncButton.
            _platformService.SetHomeButtonVisibleCallback = (show) => { HomeButton.View.Hidden = !show; };
            _platformService.SetSyncButtonVisibleCallback = (show) => { SyncButton.View.Hidden = !show; };
            //Get OS language
            _platformService.CurrentLanguage = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

            var textService = BaseAppNavigation.Resolve<Base.Interfaces.ITextService>();

            // Each step is awaited in turn: settings are set up before text, text before the
            // database reads, and the policy step before the final navigation.
            await SettingsProvider.Setup(BaseAppNavigation.Resolve<Base.Interfaces.IFileReaderService>());
            await TextProvider.Setup(textService, _platformService.CurrentLanguage, true);

            var localDatabaseService = BaseAppNavigation.Resolve<Base.Interfaces.ILocalDatabaseService>();
            // ConfigureAwait(true) resumes on the captured context, so the rest of the method
            // keeps running where the UI-facing calls were made.
            var uiSettingsModel = await localDatabaseService.GetKeyValueAsync("ui_style").ConfigureAwait(true);

            // The stored value is JSON for AppUiSettings. A missing row, an empty value, or text
            // that fails to deserialize leaves AppUiSettings unchanged, and startup carries on.
            if (!string.IsNullOrEmpty(uiSettingsModel?.Value))
            {
                try
                {
                    var uiSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<AppUiSettings>(uiSettingsModel.Value);
                    _platformService.AppUiSettings = uiSettings;
                }
                catch (Exception)
                {
                }
            }
            // Policy setup finishes before the login view model is requested.
            await Base.Helpers.PolicyHelper.SetupActivePolicy(_platformService, localDatabaseService).ConfigureAwait(true);
            // Startup ends by requesting the login view model from the platform service rather
            // than performing a segue directly.
            _platformService.NavigateToOnUI(typeof(LoginAppViewModel), null, false, false);
           
        }

        /// <summary>
        /// async void because it is called from a toolbar action; the back callback runs before the
        /// navigation starts, and exceptions from NavigateFromAsync do not reach the caller.
        /// </summary>
        public async void GoBack()
        {
            _platformService.ToolbarBackButtonCallback?.Invoke();
            await _platformService.NavigateFromAsync();
        }

        
        
        public async void GoHome()
        {
            // Home always targets TokenListViewModel with no parameter.
            await _platformService.NavigateToAsync(typeof(TokenListViewModel), null, false, false);
        }

        public void SyncClick()
        {
            // If no sync callback is registered, the click does nothing.
            _platformService.SyncClickCallback?.Invoke();
        }

        /// <summary>
        /// Each call first hides all three toolbar buttons; the first matching type then shows what
        /// it needs, performs its segue and returns. An unmatched type leaves all three hidden and
        /// performs no segue. Example: AddTokenViewModel ends with only Back visible and the title
        /// taken from add_new_token.
        /// </summary>
        void NavigationChanged(Type type, object obj)
        {
            BackButton.View.Hidden = true;
            HomeButton.View.Hidden = true;
            SyncButton.View.Hidden = true;
            // Login, register and reset are checked before the key lookup, so these screens can be
            // reached while the encryption service returns no key.
            if (type == typeof(LoginAppViewModel))
            {
                PerformSegue("LoginViewSegue", this);
                // The title is set only when ViewTitle's view is an NSTextField; if ViewTitle or
                // its view is null, or the view is another type, the previous title stays.
                var view = this.ViewTitle?.View as NSTextField;
                if (view != null)
                {
                    view.StringValue = TextProvider.GetValue("app_name");
                }
                return;
            }

            if (type == typeof(RegisterAppViewModel))
            {
                PerformSegue("RegisterViewSegue", this);
                var view = this.ViewTitle?.View as NSTextField;
                if (view != null)
                {
                    view.StringValue = TextProvider.GetValue("app_name");
                }
                return;
            }

            // Reset shows Back and Home and keeps the previous title.
            if (type == typeof(Models.MacOnlyAppResetNavVM))
            {
                BackButton.View.Hidden = false;
                HomeButton.View.Hidden = false;
                HomeButton.View.Hidden = false;
                PerformSegue("ResetAppSegue", this);
                return;
            }

            // Every screen below needs a non-empty key from the encryption service. Without one
            // the method returns with all three buttons hidden, no segue, and the current content
            // left in place.
            var key = _encryptionService.GetKey();

            if (string.IsNullOrEmpty(key))
                return;


            if (type == typeof(TokenListViewModel))
            {

                // The Hero style picks the grid segue; any other style, or AppUiSettings still
                // null, falls back to TokenViewSegue.
                if (_platformService.AppUiSettings?.TokenUIStyle == Base.Models.TokensUIMode.Hero)
                {
                    PerformSegue("GridTokenSegue", this);
                }
                else
                {
                    PerformSegue("TokenViewSegue", this);
                }
                var view = this.ViewTitle?.View as NSTextField;
                if (view != null)
                {
                    view.StringValue = TextProvider.GetValue("app_name");
                }
                return;
            }

            if (type == typeof(AddTokenViewModel))
            {
                BackButton.View.Hidden = false;
                PerformSegue("AddTokenSegue", this);
                var view = this.ViewTitle?.View as NSTextField;
                if (view != null)
                {
                    view.StringValue = TextProvider.GetValue("add_new_token");
                }
                return;
            }

            if (type == typeof(ViewTokenViewModel))
            {
                BackButton.View.Hidden = false;
                PerformSegue("ViewTokenSegue", this);
                var view = this.ViewTitle?.View as NSTextField;
                if (view != null)
                {
                    view.StringValue = TextProvider.GetValue("token_details");
                }
                return;
            }

            // The edit segue leaves all three buttons hidden and the title unchanged.
            if (type == typeof(Models.MacOnlyEditTokenNavVM))
            {
                PerformSegue("EditTokenSegue", this);
                return;
            }

            if (type == typeof(SettingsHomeViewModel))
            {
                BackButton.View.Hidden = false;
                PerformSegue("SettingsSegue", this);
                var view = this.ViewTitle?.View as NSTextField;
                if (view != null)
                {
                    view.StringValue = TextProvider.GetValue("app_settings");
                }
                return;
            }

            if (type == typeof(AboutSafeIdViewModel))
            {
                BackButton.View.Hidden = false;
                HomeButton.View.Hidden = false;
                PerformSegue("AboutSegue", this);
                var view = this.ViewTitle?.View as NSTextField;
                if (view != null)
                {
                    view.StringValue = TextProvider.GetValue("about_safeid");
                }
                return;
            }

            if (type == typeof(HelpSafeIdViewModel))
            {
                BackButton.View.Hidden = false;
                HomeButton.View.Hidden = false;
                PerformSegue("HelpSegue", this);
                var view = this.ViewTitle?.View as NSTextField;
                if (view != null)
                {
                    view.StringValue = TextProvider.GetValue("help");
                }
                return;
            }


            if (type == typeof(ClockSettingsViewModel))
            {
                BackButton.View.Hidden = false;
                HomeButton.View.Hidden = false;
                PerformSegue("ClockSegue", this);
                var view = this.ViewTitle?.View as NSTextField;
                if (view != null)
                {
                    view.StringValue = TextProvider.GetValue("time_settings");
                }
                return;
            }

            // No title is set here, so the previous screen's title stays in the toolbar.
            if (type == typeof(HelpDetailViewModel))
            {
                BackButton.View.Hidden = false;
                HomeButton.View.Hidden = false;
                PerformSegue("HelpDetailSegue", this);

                return;
            }

            if (type == typeof(AppPolicyViewModel))
            {
                BackButton.View.Hidden = false;
                HomeButton.View.Hidden = false;
                PerformSegue("AppPolicySegue", this);
                var view = this.ViewTitle?.View as NSTextField;
                if (view != null)
                {
                    view.StringValue = TextProvider.GetValue("app_policy");
                }
                return;
            }

            if (type == typeof(UserDevicesListViewModel))
            {
                BackButton.View.Hidden = false;
                HomeButton.View.Hidden = false;
                SyncButton.View.Hidden = true;
                PerformSegue("UserDevicesSegue", this);
                var view = this.ViewTitle?.View as NSTextField;
                if (view != null)
                {
                    view.StringValue = TextProvider.GetValue("device_list");
                }
                return;
            }

            // The online registration screen shows no toolbar buttons, only its title.
            if (type == typeof(RegisterOnlineAccountViewModel))
            {
                PerformSegue("RegisterOnlineSegue", this);
                var view = this.ViewTitle?.View as NSTextField;
                if (view != null)
                {
                    view.StringValue = TextProvider.GetValue("reg_online_account");
                }
                return;
            }

            if (type == typeof(TokenUploadListViewModel))
            {
                BackButton.View.Hidden = false;
                HomeButton.View.Hidden = false;
                SyncButton.View.Hidden = true;
                PerformSegue("TokenUploadSegue", this);
                var view = this.ViewTitle?.View as NSTextField;
                if (view != null)
                {
                    view.StringValue = TextProvider.GetValue("my_tokens");
                }
                return;
            }

            if (type == typeof(MyAccountViewModel))
            {
                BackButton.View.Hidden = false;
                HomeButton.View.Hidden = false;
                SyncButton.View.Hidden = true;
                PerformSegue("MyAccountSegue", this);
                var view = this.ViewTitle?.View as NSTextField;
                if (view != null)
                {
                    view.StringValue = TextProvider.GetValue("my_account");
                }
                return;
            }

            if (type == typeof(UserIdentitiesViewModel))
            {
                BackButton.View.Hidden = false;
                HomeButton.View.Hidden = false;
                SyncButton.View.Hidden = true;
                PerformSegue("MyIdentitiesSegue", this);
                var view = this.ViewTitle?.View as NSTextField;
                if (view != null)
                {
                    view.StringValue = TextProvider.GetValue("my_identities");
                }
                return;
            }

            if (type == typeof(AnalyticsOptionsViewModel))
            {
                // Analytics shows Home but not Back.
                BackButton.View.Hidden = true;
                HomeButton.View.Hidden = false;
                SyncButton.View.Hidden = true;
                PerformSegue("AnalyticsOptionSegue", this);
                var view = this.ViewTitle?.View as NSTextField;
                if (view != null)
                {
                    view.StringValue = TextProvider.GetValue("analytics_options");
                }
                return;
            }

            if (type == typeof(CloudBackupKeyViewModel))
            {
                BackButton.View.Hidden = false;
                // Cloud backup is the reverse of analytics: Back is shown and Home is hidden.
                HomeButton.View.Hidden = true;
                SyncButton.View.Hidden = true;
                PerformSegue("CloudBackupSegue", this);
                var view = this.ViewTitle?.View as NSTextField;
                if (view != null)
                {
                    view.StringValue = TextProvider.GetValue("backup_key");
                }
                return;
            }

            
        }
    }
}
