/*
 * Displays a verification sheet that asks for a PIN and/or a server OTP, driven by the
 * PinVerifyViewModel that the platform service holds as its last navigation object. ViewDidLoad
 * sets the localized texts and button styles, then hides any field the view model does not
 * require. Each of the three actions copies both text fields into the view model and runs
 * VerifyCommand. The view model answers through PropertyChanged: the display flags show or hide
 * fields, ErrorMessage fills the error label, and VisiblePopup turning false dismisses the sheet
 * and navigates back.
 */
using AppKit;

using CoreGraphics;

using Ralmefen.SafeId.Authenticator.Mc.Helpers;
using Ralmefen.SafeId.Authenticator.Mc.Services;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.ViewModels;

using Foundation;

using System;
using System.ComponentModel;

using static ObjCRuntime.Constants;

namespace Ralmefen.SafeId.Authenticator.Mc
{

	[Register ("UnlockTokenViewController")]
	public class UnlockTokenViewController : NSViewController
	{
		#region Private variables
 PinVerifyViewModel _viewModel;
		PlatformService _platformService;

		#endregion

		#region Binded UI Components
		[Outlet]
		private AppKit.NSButton BtnClose { get; set; }
		[Outlet]
		private AppKit.NSButton BtnVerify { get; set; }
		[Outlet]
		private AppKit.NSTextField LblErrorMessage { get; set; }
		[Outlet]
		private AppKit.NSTextField LblPin { get; set; }
		[Outlet]
		private AppKit.NSTextField LblServerOTP { get; set; }
		[Outlet]
		private AppKit.NSSecureTextField TxtPin { get; set; }
		[Outlet]
		private AppKit.NSSecureTextField TxtServerOTP { get; set; }
		#endregion

		#region Constructors
		public UnlockTokenViewController (IntPtr handle) : base (handle)
		{
			_platformService =
				(PlatformService)BaseAppNavigation.Resolve<Base.Interfaces.IPlatformService>();


			// The view model is taken from the navigation that opened this sheet. The hard cast
			// throws if that object is of a different type.
			_viewModel =
				(PinVerifyViewModel)_platformService.LastNavigationObject;

			_viewModel.PropertyChanged += ViewModel_PropertyChanged;

		}
		#endregion

		#region Actions
		[Action ("CloseClick:")]
		void CloseClick (Foundation.NSObject sender)
		{
			_viewModel.CancelCommand.Execute (null);
		}

		[Action ("PinEnterPress:")]
		void PinEnterPress (Foundation.NSObject sender)
		{
			// Both fields are sent whichever one is visible. A hidden field was cleared in
			// ViewDidLoad, so it contributes an empty string.
			_viewModel.Pin = TxtPin.StringValue;
			_viewModel.ServerOtp = TxtServerOTP.StringValue;
			_viewModel.VerifyCommand.Execute (null);
		}

		[Action ("ServerOTPPress:")]
		void ServerOTPPress (Foundation.NSObject sender)
		{
			// Pressing Enter in the OTP field does the same as Enter in the PIN field or the
			// Verify button.
			_viewModel.Pin = TxtPin.StringValue;
			_viewModel.ServerOtp = TxtServerOTP.StringValue;
			_viewModel.VerifyCommand.Execute (null);
		}

		[Action ("VerifyClick:")]
		void VerifyClick (Foundation.NSObject sender)
		{
			_viewModel.Pin = TxtPin.StringValue;
			_viewModel.ServerOtp = TxtServerOTP.StringValue;
			_viewModel.VerifyCommand.Execute (null);
		}
		#endregion

		#region View built
		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();


			// The view must be layer-backed before its Layer can receive a background color.
			View.WantsLayer = true;
			View.Layer.BackgroundColor =
				NSColorHelper.GetCardBackColor ().CGColor;

			LblPin.StringValue =
				Base.Services.TextProvider.GetValue ("please_enter_pin");
			TxtPin.StringValue = string.Empty;

			LblServerOTP.StringValue =
				Base.Services.TextProvider.GetValue ("please_enter_host_otp");
			TxtServerOTP.StringValue = string.Empty;

			LblErrorMessage.StringValue = string.Empty;

			BtnClose.Title =
				Base.Services.TextProvider.GetValue ("cancel");

			BtnVerify.Title =
				Base.Services.TextProvider.GetValue ("verify");


			ControlHelper.UpdateButtonStyle (BtnVerify, false);
			ControlHelper.UpdateButtonStyle (BtnClose, true);


			#region Hide the fields that are not required
			// Only hides fields at load. Later changes to the flags are applied in
			// ViewModel_PropertyChanged.
			if (_viewModel.DisplayPin == false) {
				LblPin.Hidden = true;
				TxtPin.Hidden = true;
			}

			if (_viewModel.DisplayServerOtp == false) {
				LblServerOTP.Hidden = true;
				TxtServerOTP.Hidden = true;
			}
			#endregion

		}

		/// <summary>
		/// The sheet is dismissed before the awaited navigation back. Because the method is async
		/// void, the caller cannot observe exceptions from NavigateFromAsync.
		/// </summary>
		private async void Exit ()
		{
			#region Dismiss and navigate back
			DismissController (this);
			await _platformService.NavigateFromAsync ();
			#endregion
		}



		#endregion

		#region Callbacks
		private void ViewModel_PropertyChanged (object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName) {
			case nameof (_viewModel.DisplayPin):

				LblPin.Hidden = !_viewModel.DisplayPin;
				TxtPin.Hidden = !_viewModel.DisplayPin;
				break;
			case nameof (_viewModel.DisplayServerOtp):
				LblServerOTP.Hidden = !_viewModel.DisplayServerOtp;
				TxtServerOTP.Hidden = !_viewModel.DisplayServerOtp;

				break;
			case nameof (_viewModel.ErrorMessage):

				LblErrorMessage.StringValue = _viewModel.ErrorMessage;
				break;
			case nameof (_viewModel.VisiblePopup):
				// Only a change to false closes the sheet; a change to true has no effect here.
				if (!_viewModel.VisiblePopup) {
					Exit ();
				}
				break;
			default:
				return;
			}
		}
		#endregion

		void ReleaseDesignerOutlets ()
		{
			// Disposes each of the seven outlets that is connected and sets it to null.
			if (BtnClose != null) {
				BtnClose.Dispose ();
				BtnClose = null;
			}

			if (BtnVerify != null) {
				BtnVerify.Dispose ();
				BtnVerify = null;
			}

			if (LblErrorMessage != null) {
				LblErrorMessage.Dispose ();
				LblErrorMessage = null;
			}

			if (LblPin != null) {
				LblPin.Dispose ();
				LblPin = null;
			}

			if (LblServerOTP != null) {
				LblServerOTP.Dispose ();
				LblServerOTP = null;
			}

			if (TxtPin != null) {
				TxtPin.Dispose ();
				TxtPin = null;
			}

			if (TxtServerOTP != null) {
				TxtServerOTP.Dispose ();
				TxtServerOTP = null;
			}
		}
	}
}
