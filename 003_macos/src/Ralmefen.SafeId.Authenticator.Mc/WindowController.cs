/*
 * Owns the main window and its toolbar, and gives the shared platform service its alert, yes/no
 * and title callbacks. After the window loads, it hands its toolbar items to the
 * RootViewController content controller so that navigation can show, hide and retitle them. Its
 * toolbar actions forward to that controller's GoBack, GoHome and SyncClick. Dialogs appear as
 * sheets on the key window.
 */
using System;

using AppKit;
using Foundation;
using Ralmefen.SafeId.Base.Services;

namespace Ralmefen.SafeId.Authenticator.Mc
{
    public partial class WindowController : NSWindowController
    {
        Services.PlatformService _platformService;
        public WindowController(IntPtr handle) : base(handle)
        {
            _platformService = (Services.PlatformService)BaseAppNavigation.Resolve<Base.Interfaces.IPlatformService>();
            _platformService.ShowAlertDialogCallback = DisplayAlert;
            _platformService.ShoYesNoDialogCallback = DisplayYesOrNo;
            // A title change updates both the toolbar item's Title and the text of its NSTextField
            // view; the cast throws if that view is another type.
            _platformService.ChangeTitleCallback = (title) => { this.LblTitle.Title = title; ((NSTextField)this.LblTitle.View).StringValue = title; };
        }

        public override void WindowDidLoad()
        {
            base.WindowDidLoad();
            // Requires the window's content controller to be a RootViewController; the assignments
            // below dereference the result of this cast.
            var controller = this.ContentViewController as RootViewController;
            controller.ViewTitle = this.LblTitle;
            controller.BackButton = this.BtnGoBack;
            controller.HomeButton = this.BtnHome;
            controller.SyncButton = this.BtnSync;
            ((NSTextField)controller.ViewTitle.View).StringValue = "SafeID Authenticator";

            // Back and Home start hidden; Sync keeps its storyboard state until NavigationChanged
            // first runs.
            this.BtnGoBack.View.Hidden = true;
            this.BtnHome.View.Hidden = true;
        }



        partial void GoBackClick(Foundation.NSObject sender)
        {
            ((RootViewController)this.ContentViewController).GoBack();
        }

        partial void GoHomeClick(Foundation.NSObject sender)
        {
            ((RootViewController)this.ContentViewController).GoHome();
        }

        partial void SyncClick(Foundation.NSObject sender)
        {
            ((RootViewController)this.ContentViewController).SyncClick();
        }

        public void DisplayAlert(string title, string message, string okText = "Ok")
        {
            var alert = new NSAlert()
            {
                AlertStyle = NSAlertStyle.Informational,
                InformativeText = message,
                MessageText = title
            };

            // A null okText falls back to "Ok". The sheet has no completion handler, so the caller
            // is not told when it is dismissed.
            alert.AddButton(okText ?? "Ok");

            alert.BeginSheet(NSApplication.SharedApplication.KeyWindow);

        }

        public void DisplayYesOrNo(string title, string message,Action<bool> resultCallback, string yesText = "Yes", string noText = "No")
        {
            var alert = new NSAlert()
            {
                AlertStyle = NSAlertStyle.Informational,
                InformativeText = message,
                MessageText = title
            };
            alert.AddButton(yesText ?? "Yes");
            alert.AddButton(noText ?? "No");
            // AppKit reports the first added button as 1000, so only the yes button gives true;
            // the no button or any other response gives false.
            alert.BeginSheetForResponse(NSApplication.SharedApplication.KeyWindow, (result) =>
            {
                bool isYes = result == 1000;
                resultCallback(isYes);
            });

        }
    }
}
