/*
 * Runs a macOS confirmation dialog for resetting the app by binding a view model to AppKit
 * controls. The constructor resolves the platform service and view model and subscribes to
 * property changes. ViewDidLoad then fills localized texts, hides the busy indicator, wires the
 * hide callback and calls OnLoadView. Button and checkbox actions forward to the view model, and
 * the property-changed handler pushes state back onto the controls. The dialog closes through
 * HideViewCallback, or when DialogVisible becomes false, which also navigates back through the
 * platform service.
 */
using System;
using System.ComponentModel;
using AppKit;
using Autofac;
using Ralmefen.SafeId.Authenticator.Mc.Helpers;
using Ralmefen.SafeId.Authenticator.Mc.Services;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Models;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.ViewModels;
using Foundation;

namespace Ralmefen.SafeId.Authenticator.Mc
{
    [Register("AppResetViewController")]
    public class AppResetViewController : NSViewController
    {
        private AppResetViewModel _viewModel;
        private PlatformService _platformService;

        public AppResetViewController(IntPtr handle) : base(handle)
        {
            // The cast to the concrete PlatformService throws InvalidCastException if the
            // registered IPlatformService is another type.
            _platformService = (PlatformService)BaseAppNavigation.Resolve<IPlatformService>();
            _viewModel = BaseAppNavigation.Resolve<AppResetViewModel>();

            // Later view-model changes reach the controls through this handler; the initial texts
            // are set directly in ViewDidLoad.
            _viewModel.PropertyChanged += AppResetViewModel_PropertyChanged;
        }

        [Outlet]
        NSButton BtnCancel { get; set; }

        [Outlet]
        NSButton BtnOk { get; set; }

        [Outlet]
        NSProgressIndicator BusyIndicator { get; set; }

        [Outlet]
        NSButton ChkAcceptReset { get; set; }

        [Outlet]
        NSTextField LblErrorMessage { get; set; }

        [Outlet]
        NSTextField LblMessage { get; set; }

        [Outlet]
        NSTextField LblTitle { get; set; }

        public override void ViewDidLoad()
		{
			base.ViewDidLoad();

            LblTitle.StringValue = TextProvider.GetValue("reset_app");
            LblMessage.StringValue = TextProvider.GetValue("reset_app_msg");
            ChkAcceptReset.Title = TextProvider.GetValue("reset_app_accept_chk_msg");
            LblErrorMessage.StringValue = string.Empty;

            BtnCancel.Title = TextProvider.GetValue("cancel");
            BtnOk.Title = TextProvider.GetValue("ok");

            ControlHelper.UpdateButtonStyle(BtnCancel, true);
            ControlHelper.UpdateButtonStyle(BtnOk, false);

            BusyIndicator.Hidden = true;

            // The callback is assigned before OnLoadView, so the view model can already close the
            // dialog while it loads.
            _viewModel.HideViewCallback = () =>
            {
                DismissController(this);
            };

            // This call comes last, so any property changes it raises update controls that are
            // already set up.
            _viewModel.OnLoadView();
		}

        [Export("BtnCancelClick:")]
		void BtnCancelClick(NSObject sender)
		{
            _viewModel.CancelResetCommand.Execute(null);
		}


        [Export("BtnOkClick:")]
        void BtnOkClick(NSObject sender)
        {
            _viewModel.ResetAppCommand.Execute(null);
        }

        [Export("CheckBoxChanged:")]
        void CheckBoxChanged(NSObject sender)
        {
            // Only the On state counts as accepted; Off and Mixed both pass false.
            _viewModel.SetAcceptCheck(ChkAcceptReset.State == NSCellStateValue.On);
        }

        /// <summary>
        /// The method is async void because it is an event handler; only the DialogVisible branch
        /// awaits, and it navigates after the dismissal.
        /// </summary>
        private async void AppResetViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(_viewModel.ErrorMessage):
                    // A null message is turned into an empty string, so clearing the error blanks
                    // the label.
                    LblErrorMessage.StringValue = _viewModel.ErrorMessage ?? string.Empty;
                    break;

                case nameof(_viewModel.IsBusy):
                    // Visibility and animation switch together, so a hidden indicator is never
                    // left spinning.
                    if (_viewModel.IsBusy)
                    {
                        BusyIndicator.Hidden = false;
                        BusyIndicator.StartAnimation(null);
                    }
                    else
                    {
                        BusyIndicator.Hidden = true;
                        BusyIndicator.StopAnimation(null);
                    }
                    break;

                case nameof(_viewModel.ResetButtonEnabled):
                    BtnOk.Enabled = _viewModel.ResetButtonEnabled;
                    break;

                case nameof(_viewModel.DialogVisible):
                    // Only a change to false acts; DialogVisible becoming true leaves the dialog
                    // as it is.
                    if (false == _viewModel.DialogVisible)
                    {
                        // The dialog is dismissed first, and navigation away runs afterwards
                        // without blocking the UI thread.
                        DismissController(this);
                        await _platformService.NavigateFromAsync();
                    }
                    break;

                case nameof(_viewModel.AcceptCheck):
                    // Mirrors the view model's AcceptCheck onto the checkbox, for example when the
                    // view model resets it.
                    ChkAcceptReset.State = _viewModel.AcceptCheck ? NSCellStateValue.On : NSCellStateValue.Off;
                    break;
            }
        }

        /// <summary>
        /// Disposes each of the seven outlets that is still set and nulls it, so a repeated call
        /// skips controls that are already released.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (BtnCancel != null)
            {
                BtnCancel.Dispose();
                BtnCancel = null;
            }

            if (BtnOk != null)
            {
                BtnOk.Dispose();
                BtnOk = null;
            }

            if (LblErrorMessage != null)
            {
                LblErrorMessage.Dispose();
                LblErrorMessage = null;
            }

            if (ChkAcceptReset != null)
            {
                ChkAcceptReset.Dispose();
                ChkAcceptReset = null;
            }

            if (LblTitle != null)
            {
                LblTitle.Dispose();
                LblTitle = null;
            }

            if (LblMessage != null)
            {
                LblMessage.Dispose();
                LblMessage = null;
            }

            if (BusyIndicator != null)
            {
                BusyIndicator.Dispose();
                BusyIndicator = null;
            }
        }
    }
}
