/*
 * Displays the app's PIN and lock policy: five captions from TextProvider, four value labels (PIN
 * lifetime, lockout time, retry limit, idle time to lock) and six rule lines. The constructor
 * resolves the view model and subscribes to it. ViewDidLoad fills the captions, shows whatever
 * values the view model already holds and then calls LoadData. After that, each property-change
 * notification rewrites only the label bound to that property, and notifications for properties
 * not named in the switch are ignored.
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
    [Register("AppPolicyViewController")]
    public class AppPolicyViewController : NSViewController
    {
        /// <summary>
        /// Resolved once per controller and kept for its lifetime; the handler attached in the
        /// constructor reads from this same instance.
        /// </summary>
        AppPolicyViewModel _viewModel;
        readonly PlatformService _platformService;

        [Outlet]
        NSTextField LblIdeltimetoLockVal { get; set; }

        [Outlet]
        NSTextField LblIdletimetoLock { get; set; }

        [Outlet]
        NSTextField LblLockouttime { get; set; }

        [Outlet]
        NSTextField LblLockouttimeVal { get; set; }

        [Outlet]
        NSTextField LblPinLifetime { get; set; }

        [Outlet]
        NSTextField LblPinLifetimeVal { get; set; }

        [Outlet]
        NSTextField LblPinRetry { get; set; }

        [Outlet]
        NSTextField LblPinRetryVal { get; set; }

        [Outlet]
        NSTextField LblPolicy { get; set; }

        [Outlet]
        NSTextField LblPolicyV1 { get; set; }

        [Outlet]
        NSTextField LblPolicyV2 { get; set; }

        [Outlet]
        NSTextField LblPolicyV3 { get; set; }

        [Outlet]
        NSTextField LblPolicyV4 { get; set; }

        [Outlet]
        NSTextField LblPolicyV5 { get; set; }

        [Outlet]
        NSTextField LblPolicyV6 { get; set; }

        [Outlet]
        NSView MainContainer { get; set; }

        public AppPolicyViewController(IntPtr handle) : base(handle)
        {
            // The cast requires the registered IPlatformService to be a PlatformService, otherwise
            // the constructor throws InvalidCastException.
            _platformService = (PlatformService)BaseAppNavigation.Resolve<IPlatformService>();
            _viewModel = BaseAppNavigation.Resolve<AppPolicyViewModel>();
            // Attached once here, before LoadData, so notifications raised while loading reach the
            // handler and repeated view loads add no duplicate handlers.
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // Captions come from TextProvider by key and do not change after load; only the value
            // and rule labels are updated later.
            LblPolicy.StringValue = TextProvider.GetValue("pin_complexity");
            LblPinLifetime.StringValue = TextProvider.GetValue("pin_lifetime");
            LblLockouttime.StringValue = TextProvider.GetValue("pin_lockout_time");
            LblPinRetry.StringValue = TextProvider.GetValue("pin_retrylimit");
            LblIdletimetoLock.StringValue = TextProvider.GetValue("app_idle_time_to_lock");
            // The six rule lines start blank and are filled only when the matching
            // Pin…ValidationRule notification arrives.
            LblPolicyV1.StringValue = string.Empty;
            LblPolicyV2.StringValue = string.Empty;
            LblPolicyV3.StringValue = string.Empty;
            LblPolicyV4.StringValue = string.Empty;
            LblPolicyV5.StringValue = string.Empty;
            LblPolicyV6.StringValue = string.Empty;
            // Values the view model already holds are shown at once, with null turned into an
            // empty string; later values arrive through the handler.
            LblPinLifetimeVal.StringValue = _viewModel.AppPolicyPinLife ?? string.Empty;
            LblLockouttimeVal.StringValue = _viewModel.AppPolicyPinLock ?? string.Empty;
            LblPinRetryVal.StringValue = _viewModel.AppPolicyPinRetry ?? string.Empty;
            LblIdeltimetoLockVal.StringValue = _viewModel.AppIdleTimetoLock ?? string.Empty;

            // Called last, after base.ViewDidLoad has connected the outlets, so any notification
            // it triggers can write to labels that already exist.
            _viewModel.LoadData();
        }

        /// <summary>
        /// Matches the notification name against nameof of each property, which keeps the case
        /// labels in step with the view model's property names.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(_viewModel.AppIdleTimetoLock):
                    LblIdeltimetoLockVal.StringValue = _viewModel.AppIdleTimetoLock ?? string.Empty;
                    break;
                case nameof(_viewModel.AppPolicyPinLock):
                    LblLockouttimeVal.StringValue = _viewModel.AppPolicyPinLock ?? string.Empty;
                    break;
                case nameof(_viewModel.AppPolicyPinLife):
                    LblPinLifetimeVal.StringValue = _viewModel.AppPolicyPinLife ?? string.Empty;
                    break;
                case nameof(_viewModel.AppPolicyPinRetry):
                    LblPinRetryVal.StringValue = _viewModel.AppPolicyPinRetry ?? string.Empty;
                    break;
                // The rule lines map in reverse of the switch order: numbers to V1, lower to V2,
                // upper to V3, special to V4, sequence to V5 and pairs to V6.
                case nameof(_viewModel.PinPairsValidationRule):
                    LblPolicyV6.StringValue = _viewModel.PinPairsValidationRule;
                    break;
                case nameof(_viewModel.PinSeqValidationRule):
                    LblPolicyV5.StringValue = _viewModel.PinSeqValidationRule;
                    break;
                case nameof(_viewModel.PinSpecialValidationRule):
                    LblPolicyV4.StringValue = _viewModel.PinSpecialValidationRule;
                    break;
                case nameof(_viewModel.PinUpperValidationRule):
                    LblPolicyV3.StringValue = _viewModel.PinUpperValidationRule;
                    break;
                case nameof(_viewModel.PinLowerValidationRule):
                    LblPolicyV2.StringValue = _viewModel.PinLowerValidationRule;
                    break;
                case nameof(_viewModel.PinNumbersValidationRule):
                    LblPolicyV1.StringValue = _viewModel.PinNumbersValidationRule;
                    break;
            }
        }

        /// <summary>
        /// Disposes each outlet's native wrapper, including MainContainer, and clears the
        /// reference; the null checks make a repeated call harmless.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (MainContainer != null)
            {
                MainContainer.Dispose();
                MainContainer = null;
            }
            if (LblPolicy != null)
            {
                LblPolicy.Dispose();
                LblPolicy = null;
            }
            if (LblPolicyV1 != null)
            {
                LblPolicyV1.Dispose();
                LblPolicyV1 = null;
            }
            if (LblPolicyV2 != null)
            {
                LblPolicyV2.Dispose();
                LblPolicyV2 = null;
            }
            if (LblPolicyV3 != null)
            {
                LblPolicyV3.Dispose();
                LblPolicyV3 = null;
            }
            if (LblPolicyV4 != null)
            {
                LblPolicyV4.Dispose();
                LblPolicyV4 = null;
            }
            if (LblPolicyV5 != null)
            {
                LblPolicyV5.Dispose();
                LblPolicyV5 = null;
            }
            if (LblPolicyV6 != null)
            {
                LblPolicyV6.Dispose();
                LblPolicyV6 = null;
            }
            if (LblPinLifetime != null)
            {
                LblPinLifetime.Dispose();
                LblPinLifetime = null;
            }
            if (LblPinLifetimeVal != null)
            {
                LblPinLifetimeVal.Dispose();
                LblPinLifetimeVal = null;
            }
            if (LblLockouttime != null)
            {
                LblLockouttime.Dispose();
                LblLockouttime = null;
            }
            if (LblLockouttimeVal != null)
            {
                LblLockouttimeVal.Dispose();
                LblLockouttimeVal = null;
            }
            if (LblPinRetry != null)
            {
                LblPinRetry.Dispose();
                LblPinRetry = null;
            }
            if (LblPinRetryVal != null)
            {
                LblPinRetryVal.Dispose();
                LblPinRetryVal = null;
            }
            if (LblIdletimetoLock != null)
            {
                LblIdletimetoLock.Dispose();
                LblIdletimetoLock = null;
            }
            if (LblIdeltimetoLockVal != null)
            {
                LblIdeltimetoLockVal.Dispose();
                LblIdeltimetoLockVal = null;
            }
        }
    }
}
