// WARNING
//
// This file has been generated automatically
// to store outlets and actions made in the UI designer.
// If it is removed, they will be lost.
// Manual changes to this file may not be handled correctly.
//
using Foundation;

namespace Ralmefen.SafeId.Authenticator.Mc
{
    [Register ("AnalyticsOptionsViewController")]
    partial class AnalyticsOptionsViewController
    {
        [Outlet]
        private AppKit.NSButton BtnSaveAnalytics { get; set; }

        [Outlet]
        private AppKit.NSTextField LblAppName { get; set; }

        [Outlet]
        private AppKit.NSTextField LblEnableAnalytics { get; set; }

        [Outlet]
        private AppKit.NSTextField LblEnableCrashLogs { get; set; }

        [Outlet]
        private AppKit.NSTextField LblHelpMsg { get; set; }

        [Outlet]
        private AppKit.NSSwitch SwitchEnableAnalytics { get; set; }

        [Outlet]
        private AppKit.NSSwitch SwitchEnableCrash { get; set; }

        [Action ("BtnContinueClick:")]
        partial void BtnContinueClick (Foundation.NSObject sender);

        void ReleaseDesignerOutlets ()
        {
            if (LblAppName != null) {
                LblAppName.Dispose ();
                LblAppName = null;
            }

            if (LblHelpMsg != null) {
                LblHelpMsg.Dispose ();
                LblHelpMsg = null;
            }

            if (LblEnableCrashLogs != null) {
                LblEnableCrashLogs.Dispose ();
                LblEnableCrashLogs = null;
            }

            if (LblEnableAnalytics != null) {
                LblEnableAnalytics.Dispose ();
                LblEnableAnalytics = null;
            }

            if (SwitchEnableCrash != null) {
                SwitchEnableCrash.Dispose ();
                SwitchEnableCrash = null;
            }

            if (SwitchEnableAnalytics != null) {
                SwitchEnableAnalytics.Dispose ();
                SwitchEnableAnalytics = null;
            }

            if (BtnSaveAnalytics != null) {
                BtnSaveAnalytics.Dispose ();
                BtnSaveAnalytics = null;
            }
        }
    }
}
