using Foundation;

namespace Ralmefen.SafeId.Authenticator.Mc {
    [Register ("MyIdentitiesViewController")]
    partial class MyIdentitiesViewController {
        [Outlet]
        AppKit.NSProgressIndicator BusyIndicator { get; set; }

        [Outlet]
        AppKit.NSTextField LblSyncedTime { get; set; }

        [Outlet]
        AppKit.NSTableView TableIdentitiesList { get; set; }

        void ReleaseDesignerOutlets () {
            if (LblSyncedTime != null) {
                LblSyncedTime.Dispose ();
                LblSyncedTime = null;
            }

            if (TableIdentitiesList != null) {
                TableIdentitiesList.Dispose ();
                TableIdentitiesList = null;
            }

            if (BusyIndicator != null) {
                BusyIndicator.Dispose ();
                BusyIndicator = null;
            }
        }
    }
}
