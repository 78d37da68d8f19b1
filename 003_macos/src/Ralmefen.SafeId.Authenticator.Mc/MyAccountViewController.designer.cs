// WARNING
//
// This file has been generated automatically by Xamarin Studio from the outlets and
// actions declared in your storyboard file.
// Manual changes to this file will not be maintained.
//
using Foundation;

namespace Ralmefen.SafeId.Authenticator.Mc
{
	partial class MyAccountViewController
	{
		[Outlet]
		AppKit.NSView AddIdentityView { get; set; }

		[Outlet]
		AppKit.NSButton BtnCancelAddIdentity { get; set; }

		[Outlet]
		AppKit.NSButton BtnClose { get; set; }

		[Outlet]
		AppKit.NSButton BtnDelete { get; set; }

		[Outlet]
		AppKit.NSButton BtnResendCode { get; set; }

		[Outlet]
		AppKit.NSButton BtnSubmitLoginCode { get; set; }

		[Outlet]
		AppKit.NSButton BtnSubmitLoginIdentity { get; set; }

		[Outlet]
		AppKit.NSButton BtnVerify { get; set; }

		[Outlet]
		AppKit.NSProgressIndicator BusyIndicator { get; set; }

		[Outlet]
		AppKit.NSView CodeSubmitView { get; set; }

		[Outlet]
		AppKit.NSView IdentitySubmitView { get; set; }

		[Outlet]
		AppKit.NSTextField LblErrorMessage2 { get; set; }

		[Outlet]
		AppKit.NSTextField LblLoginCode { get; set; }

		[Outlet]
		AppKit.NSTextField LblLoginIdentity { get; set; }

		[Outlet]
		AppKit.NSTextField LblSelectedIdentity { get; set; }

		[Outlet]
		AppKit.NSView ManageIdentityView { get; set; }

		[Outlet]
		AppKit.NSTableView TableUserIdentities { get; set; }

		[Outlet]
		AppKit.NSTextField TxtLoginCode { get; set; }

		[Outlet]
		AppKit.NSTextField TxtLoginIdentity { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (AddIdentityView != null) {
				AddIdentityView.Dispose ();
				AddIdentityView = null;
			}

			if (BtnCancelAddIdentity != null) {
				BtnCancelAddIdentity.Dispose ();
				BtnCancelAddIdentity = null;
			}

			if (BtnClose != null) {
				BtnClose.Dispose ();
				BtnClose = null;
			}

			if (BtnDelete != null) {
				BtnDelete.Dispose ();
				BtnDelete = null;
			}

			if (BtnResendCode != null) {
				BtnResendCode.Dispose ();
				BtnResendCode = null;
			}

			if (BtnSubmitLoginCode != null) {
				BtnSubmitLoginCode.Dispose ();
				BtnSubmitLoginCode = null;
			}

			if (BtnSubmitLoginIdentity != null) {
				BtnSubmitLoginIdentity.Dispose ();
				BtnSubmitLoginIdentity = null;
			}

			if (BtnVerify != null) {
				BtnVerify.Dispose ();
				BtnVerify = null;
			}

			if (BusyIndicator != null) {
				BusyIndicator.Dispose ();
				BusyIndicator = null;
			}

			if (CodeSubmitView != null) {
				CodeSubmitView.Dispose ();
				CodeSubmitView = null;
			}

			if (IdentitySubmitView != null) {
				IdentitySubmitView.Dispose ();
				IdentitySubmitView = null;
			}

			if (LblErrorMessage2 != null) {
				LblErrorMessage2.Dispose ();
				LblErrorMessage2 = null;
			}

			if (LblLoginCode != null) {
				LblLoginCode.Dispose ();
				LblLoginCode = null;
			}

			if (LblLoginIdentity != null) {
				LblLoginIdentity.Dispose ();
				LblLoginIdentity = null;
			}

			if (LblSelectedIdentity != null) {
				LblSelectedIdentity.Dispose ();
				LblSelectedIdentity = null;
			}

			if (ManageIdentityView != null) {
				ManageIdentityView.Dispose ();
				ManageIdentityView = null;
			}

			if (TableUserIdentities != null) {
				TableUserIdentities.Dispose ();
				TableUserIdentities = null;
			}

			if (TxtLoginCode != null) {
				TxtLoginCode.Dispose ();
				TxtLoginCode = null;
			}

			if (TxtLoginIdentity != null) {
				TxtLoginIdentity.Dispose ();
				TxtLoginIdentity = null;
			}

		}
	}
}
