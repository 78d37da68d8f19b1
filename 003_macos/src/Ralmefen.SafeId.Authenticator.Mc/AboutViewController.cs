/*
 * Shows an About pane. The constructor resolves the view model and subscribes to its change
 * notifications. ViewDidLoad fills the static labels and then asks the view model to load, and the
 * handler copies AboutText into the description label once it is reported. A link button runs the
 * view model's web command.
 */
using AppKit;
using Ralmefen.SafeId.Authenticator.Mc.Helpers;
using Ralmefen.SafeId.Authenticator.Mc.Services;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.ViewModels;
using Foundation;
using System;
using System.ComponentModel;

namespace Ralmefen.SafeId.Authenticator.Mc
{
    /// <summary>
    /// Register exposes the class to the Objective-C runtime under this name, so a storyboard can
    /// create it through the IntPtr constructor.
    /// </summary>
    [Register("AboutViewController")]
    public class AboutViewController : NSViewController
    {
        AboutSafeIdViewModel _viewModel;
        readonly PlatformService _platformService;

        [Outlet]
        NSImageView ImgLogo { get; set; }

        [Outlet]
        NSTextField LblAppName { get; set; }

        [Outlet]
        NSTextField LblDescription { get; set; }

        [Outlet]
        NSTextField LblVersion { get; set; }

        public AboutViewController(IntPtr handle) : base(handle)
        {
            // The cast requires the registered IPlatformService to be a PlatformService; any other
            // implementation makes construction throw InvalidCastException.
            _platformService = (PlatformService)BaseAppNavigation.Resolve<IPlatformService>();
            _viewModel = BaseAppNavigation.Resolve<AboutSafeIdViewModel>();
            // Subscribing here, before ViewDidLoad calls LoadData, means a notification raised
            // during loading is not missed.
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            LblAppName.StringValue = TextProvider.GetValue("app_name");
            // For example, a "version" text of "Version" and an AppVersionString of "2.1" show
            // "Version 2.1".
            LblVersion.StringValue = TextProvider.GetValue("version") + " " + _viewModel.AppVersionString;
            // Stays blank until AboutText is reported; the handler turns a null AboutText into an
            // empty string.
            LblDescription.StringValue = string.Empty;
            ImgLogo.Image = ImageHelper.GetThemeImage("ic_safeid");
            _viewModel.LoadData();
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(_viewModel.AboutText):
                    LblDescription.StringValue = _viewModel.AboutText ?? string.Empty;
                    break;
            }
        }

        [Action("LinkClick:")]
        void LinkClick(NSObject sender)
        {
            // The null-conditional call makes the click do nothing when no command is set.
            _viewModel.OpenRalmefenWebCommand?.Execute(null);
        }

        /// <summary>
        /// Disposes each outlet's native wrapper and clears it; the null checks make a second call
        /// harmless.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (LblAppName != null)
            {
                LblAppName.Dispose();
                LblAppName = null;
            }
            if (LblDescription != null)
            {
                LblDescription.Dispose();
                LblDescription = null;
            }
            if (LblVersion != null)
            {
                LblVersion.Dispose();
                LblVersion = null;
            }
            if (ImgLogo != null)
            {
                ImgLogo.Dispose();
                ImgLogo = null;
            }
        }
    }
}
