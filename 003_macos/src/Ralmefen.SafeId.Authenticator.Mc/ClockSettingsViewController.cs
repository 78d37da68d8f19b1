/*
 * Shows clock details: local and UTC time, time zone, offset, daylight-saving name and whether
 * daylight saving is available. A button runs the view model's time verification command. Setup
 * runs in ViewDidAppear rather than ViewDidLoad, so each time the view is shown the captions are
 * reapplied, the value labels are blanked and LoadTimeData is requested. ViewDidDisappear calls
 * StopTimer. Between those two calls, each property-change notification rewrites the one value
 * label bound to it.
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
    /// Register exposes the class to the Objective-C runtime under this name so the storyboard can
    /// create it through the IntPtr constructor.
    /// </summary>
    [Register("ClockSettingsViewController")]
    public class ClockSettingsViewController : NSViewController
    {
        ClockSettingsViewModel _viewModel;
        readonly PlatformService _platformService;

        [Outlet]
        NSButton BtnVerifyUTCTime { get; set; }

        [Outlet]
        NSTextField LblDaylightSavingText { get; set; }

        [Outlet]
        NSTextField LblDaylightSavingValue { get; set; }

        [Outlet]
        NSTextField LblDaylightSupportText { get; set; }

        [Outlet]
        NSTextField LblDaylightSupportValue { get; set; }

        [Outlet]
        NSTextField LblLocalTimeText { get; set; }

        [Outlet]
        NSTextField LblLocalTimeValue { get; set; }

        [Outlet]
        NSTextField LblTimeOffsetText { get; set; }

        [Outlet]
        NSTextField LblTimeOffsetValue { get; set; }

        [Outlet]
        NSTextField LblTimeZoneText { get; set; }

        [Outlet]
        NSTextField LblTimeZoneValue { get; set; }

        [Outlet]
        NSTextField LblUTCTimeText { get; set; }

        [Outlet]
        NSTextField LblUTCTimeValue { get; set; }

        public ClockSettingsViewController(IntPtr handle) : base(handle)
        {
            // The cast requires the registered IPlatformService to be a PlatformService; any other
            // implementation makes construction throw InvalidCastException.
            _platformService = (PlatformService)BaseAppNavigation.Resolve<IPlatformService>();
            _viewModel = BaseAppNavigation.Resolve<ClockSettingsViewModel>();
            // Subscribed once in the constructor rather than on each appearance, so showing the
            // view repeatedly does not attach duplicate handlers.
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        /// <summary>
        /// Runs on every appearance, not once per load, so captions and button title are set again
        /// and all values are reset each time the pane is shown.
        /// </summary>
        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            LblLocalTimeText.StringValue = TextProvider.GetValue("current_local_time");
            LblUTCTimeText.StringValue = TextProvider.GetValue("current_utc_time");
            LblTimeZoneText.StringValue = TextProvider.GetValue("time_zone");
            LblTimeOffsetText.StringValue = TextProvider.GetValue("time_offset");
            LblDaylightSavingText.StringValue = TextProvider.GetValue("daylight_name");
            LblDaylightSupportText.StringValue = TextProvider.GetValue("daylight_save_available");
            BtnVerifyUTCTime.Title = TextProvider.GetValue("verify_time_remote");

            ControlHelper.UpdateButtonStyle(BtnVerifyUTCTime, false);

            // Blanking the values first keeps readings from an earlier appearance off screen until
            // the view model reports fresh ones.
            LblLocalTimeValue.StringValue = string.Empty;
            LblUTCTimeValue.StringValue = string.Empty;
            LblTimeZoneValue.StringValue = string.Empty;
            LblTimeOffsetValue.StringValue = string.Empty;
            LblDaylightSavingValue.StringValue = string.Empty;
            LblDaylightSupportValue.StringValue = string.Empty;
            // Requested after the labels are blanked, so incoming notifications overwrite the
            // empty values instead of being cleared by them.
            _viewModel.LoadTimeData();
        }

        public override void ViewDidDisappear()
        {
            base.ViewDidDisappear();
            // Called on every disappearance, pairing with the LoadTimeData request made on every
            // appearance.
            _viewModel.StopTimer();
        }

        /// <summary>
        /// Each case writes only its own value label and turns a null property into an empty
        /// string; unlisted property names are ignored.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(_viewModel.DaylightSaveSupport):
                    LblDaylightSupportValue.StringValue = _viewModel.DaylightSaveSupport ?? string.Empty;
                    break;
                case nameof(_viewModel.DayLightName):
                    LblDaylightSavingValue.StringValue = _viewModel.DayLightName ?? string.Empty;
                    break;
                case nameof(_viewModel.OffSet):
                    LblTimeOffsetValue.StringValue = _viewModel.OffSet ?? string.Empty;
                    break;
                case nameof(_viewModel.TimeZone):
                    LblTimeZoneValue.StringValue = _viewModel.TimeZone ?? string.Empty;
                    break;
                case nameof(_viewModel.CurrentUTCTime):
                    LblUTCTimeValue.StringValue = _viewModel.CurrentUTCTime ?? string.Empty;
                    break;
                case nameof(_viewModel.CurrentLocalTime):
                    LblLocalTimeValue.StringValue = _viewModel.CurrentLocalTime ?? string.Empty;
                    break;
            }
        }

        [Action("VerifyUTCTimeClick:")]
        void VerifyUTCTimeClick(NSObject sender)
        {
            // Called without a null check, so VerifyTimeCommand must be set whenever this button
            // can be clicked.
            _viewModel.VerifyTimeCommand.Execute(null);
        }

        /// <summary>
        /// Disposes each outlet's native wrapper and clears the reference; the null checks make a
        /// second call harmless.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (LblLocalTimeText != null)
            {
                LblLocalTimeText.Dispose();
                LblLocalTimeText = null;
            }
            if (LblLocalTimeValue != null)
            {
                LblLocalTimeValue.Dispose();
                LblLocalTimeValue = null;
            }
            if (LblUTCTimeText != null)
            {
                LblUTCTimeText.Dispose();
                LblUTCTimeText = null;
            }
            if (LblUTCTimeValue != null)
            {
                LblUTCTimeValue.Dispose();
                LblUTCTimeValue = null;
            }
            if (LblTimeZoneText != null)
            {
                LblTimeZoneText.Dispose();
                LblTimeZoneText = null;
            }
            if (LblTimeZoneValue != null)
            {
                LblTimeZoneValue.Dispose();
                LblTimeZoneValue = null;
            }
            if (LblTimeOffsetText != null)
            {
                LblTimeOffsetText.Dispose();
                LblTimeOffsetText = null;
            }
            if (LblTimeOffsetValue != null)
            {
                LblTimeOffsetValue.Dispose();
                LblTimeOffsetValue = null;
            }
            if (LblDaylightSavingText != null)
            {
                LblDaylightSavingText.Dispose();
                LblDaylightSavingText = null;
            }
            if (LblDaylightSavingValue != null)
            {
                LblDaylightSavingValue.Dispose();
                LblDaylightSavingValue = null;
            }
            if (LblDaylightSupportText != null)
            {
                LblDaylightSupportText.Dispose();
                LblDaylightSupportText = null;
            }
            if (LblDaylightSupportValue != null)
            {
                LblDaylightSupportValue.Dispose();
                LblDaylightSupportValue = null;
            }
            if (BtnVerifyUTCTime != null)
            {
                BtnVerifyUTCTime.Dispose();
                BtnVerifyUTCTime = null;
            }
        }
    }
}
