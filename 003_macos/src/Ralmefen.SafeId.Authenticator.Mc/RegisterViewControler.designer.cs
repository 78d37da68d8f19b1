// WARNING
//
// This file has been generated automatically by Xamarin Studio to store outlets and
// actions made in the UI designer. If it is removed, they will be lost.
// Manual changes to this file may not be handled correctly.
//
using Foundation;
using System.CodeDom.Compiler;

namespace Ralmefen.SafeId.Authenticator.Mc {
	[Register ("RegisterViewControler")]
	partial class RegisterViewControler {
		[Outlet]
		AppKit.NSButton BtnCancel { get; set; }

		[Outlet]
		AppKit.NSButton BtnContinueToApp { get; set; }

		[Outlet]
		AppKit.NSButton BtnRegister { get; set; }

		[Outlet]
		AppKit.NSButton BtnShowPinView { get; set; }

		[Outlet]
		AppKit.NSProgressIndicator BusyIndicator { get; set; }

		[Outlet]
		AppKit.NSImageView ImgLogo { get; set; }

		[Outlet]
		AppKit.NSBox InitViewContainer { get; set; }

		[Outlet]
		AppKit.NSTextField LblConfirmPinTitle { get; set; }

		[Outlet]
		AppKit.NSTextField LblErrorMessage { get; set; }

		[Outlet]
		AppKit.NSTextField LblPin { get; set; }

		[Outlet]
		AppKit.NSTextField LblPinSetupMsg { get; set; }

		[Outlet]
		AppKit.NSTextField LblTitle { get; set; }

		[Outlet]
		AppKit.NSBox PinContainer { get; set; }

		[Outlet]
		AppKit.NSSecureTextField TxtConfirmPin { get; set; }

		[Outlet]
		AppKit.NSTextField TxtPin { get; set; }

		[Action ("ConfirmPINActivated:")]
		partial void ConfirmPINActivated (Foundation.NSObject sender);

		[Action ("ContinueToApp:")]
		partial void ContinueToApp (Foundation.NSObject sender);

		[Action ("PinCancelClicked:")]
		partial void PinCancelClicked (Foundation.NSObject sender);

		[Action ("RegisterClick:")]
		partial void RegisterClick (Foundation.NSObject sender);

		[Action ("ShowPinViewClicked:")]
		partial void ShowPinViewClicked (Foundation.NSObject sender);
		
		void ReleaseDesignerOutlets ()
		{
			if (BtnCancel != null) {
				BtnCancel.Dispose ();
				BtnCancel = null;
			}

			if (BtnContinueToApp != null) {
				BtnContinueToApp.Dispose ();
				BtnContinueToApp = null;
			}

			if (BtnRegister != null) {
				BtnRegister.Dispose ();
				BtnRegister = null;
			}

			if (BtnShowPinView != null) {
				BtnShowPinView.Dispose ();
				BtnShowPinView = null;
			}

			if (BusyIndicator != null) {
				BusyIndicator.Dispose ();
				BusyIndicator = null;
			}

			if (InitViewContainer != null) {
				InitViewContainer.Dispose ();
				InitViewContainer = null;
			}

			if (LblConfirmPinTitle != null) {
				LblConfirmPinTitle.Dispose ();
				LblConfirmPinTitle = null;
			}

			if (LblErrorMessage != null) {
				LblErrorMessage.Dispose ();
				LblErrorMessage = null;
			}

			if (LblPin != null) {
				LblPin.Dispose ();
				LblPin = null;
			}

			if (LblPinSetupMsg != null) {
				LblPinSetupMsg.Dispose ();
				LblPinSetupMsg = null;
			}

			if (LblTitle != null) {
				LblTitle.Dispose ();
				LblTitle = null;
			}

			if (PinContainer != null) {
				PinContainer.Dispose ();
				PinContainer = null;
			}

			if (TxtConfirmPin != null) {
				TxtConfirmPin.Dispose ();
				TxtConfirmPin = null;
			}

			if (TxtPin != null) {
				TxtPin.Dispose ();
				TxtPin = null;
			}

			if (ImgLogo != null) {
				ImgLogo.Dispose ();
				ImgLogo = null;
			}
		}
	}
}
