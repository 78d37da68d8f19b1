// WARNING
//
// This file has been generated automatically by Xamarin Studio from the outlets and
// actions declared in your storyboard file.
// Manual changes to this file will not be maintained.
//
using Foundation;

namespace Ralmefen.SafeId.Authenticator.Mc
{
	partial class UserDevicesViewController
	{
		[Outlet]
		AppKit.NSButton BtnClose { get; set; }

		[Outlet]
		AppKit.NSButton BtnDelete { get; set; }

		[Outlet]
		AppKit.NSButton BtnMakePrimary { get; set; }

		[Outlet]
		AppKit.NSProgressIndicator BusyIndicator { get; set; }

		[Outlet]
		AppKit.NSView DeviceManageView { get; set; }

		[Outlet]
		AppKit.NSTableView DevicesTableView { get; set; }

		[Outlet]
		AppKit.NSTextField LblDeviceName { get; set; }

		[Outlet]
		AppKit.NSTextField LblSyncedTime { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (BtnClose != null) {
				BtnClose.Dispose ();
				BtnClose = null;
			}

			if (BtnDelete != null) {
				BtnDelete.Dispose ();
				BtnDelete = null;
			}

			if (BtnMakePrimary != null) {
				BtnMakePrimary.Dispose ();
				BtnMakePrimary = null;
			}

			if (BusyIndicator != null) {
				BusyIndicator.Dispose ();
				BusyIndicator = null;
			}

			if (DeviceManageView != null) {
				DeviceManageView.Dispose ();
				DeviceManageView = null;
			}

			if (DevicesTableView != null) {
				DevicesTableView.Dispose ();
				DevicesTableView = null;
			}

			if (LblDeviceName != null) {
				LblDeviceName.Dispose ();
				LblDeviceName = null;
			}

			if (LblSyncedTime != null) {
				LblSyncedTime.Dispose ();
				LblSyncedTime = null;
			}
		}
	}
}
