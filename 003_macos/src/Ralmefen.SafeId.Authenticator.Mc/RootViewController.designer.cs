using Foundation;
using System.CodeDom.Compiler;

namespace Ralmefen.SafeId.Authenticator.Mc {
	[Register ("RootViewController")]
	partial class RootViewController {
		[Outlet]
		AppKit.NSView RootView { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (RootView != null) {
				RootView.Dispose ();
				RootView = null;
			}
		}
	}
}
