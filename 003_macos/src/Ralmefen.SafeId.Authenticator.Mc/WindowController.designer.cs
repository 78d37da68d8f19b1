using Foundation;
using System.CodeDom.Compiler;

namespace Ralmefen.SafeId.Authenticator.Mc {
	[Register ("WindowController")]
	partial class WindowController {
		[Outlet]
		AppKit.NSToolbarItem BtnGoBack { get; set; }

		[Outlet]
		AppKit.NSToolbarItem BtnHome { get; set; }

		[Outlet]
		AppKit.NSToolbarItem BtnSync { get; set; }

		[Outlet]
		AppKit.NSToolbarItem LblTitle { get; set; }

		[Action ("GoBackClick:")]
		partial void GoBackClick (Foundation.NSObject sender);

		[Action ("GoHomeClick:")]
		partial void GoHomeClick (Foundation.NSObject sender);

		[Action ("SyncClick:")]
		partial void SyncClick (Foundation.NSObject sender);

		void ReleaseDesignerOutlets ()
		{
			if (BtnGoBack != null) {
				BtnGoBack.Dispose ();
				BtnGoBack = null;
			}

			if (BtnHome != null) {
				BtnHome.Dispose ();
				BtnHome = null;
			}

			if (BtnSync != null) {
				BtnSync.Dispose ();
				BtnSync = null;
			}

			if (LblTitle != null) {
				LblTitle.Dispose ();
				LblTitle = null;
			}
		}
	}
}
