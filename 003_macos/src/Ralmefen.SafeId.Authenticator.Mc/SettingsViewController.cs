/*
 * Runs a macOS settings screen that forwards card-button clicks to a settings view model and shows
 * two overlay cards: one to verify or change a PIN and one for app-lock options. The constructor
 * resolves the view model using the platform service's last navigation object. It also subscribes
 * to PropertyChanged on the view model and on its Pin and ConfirmPin validators. ViewDidLoad
 * builds the PIN fields and labels in code and only then calls LoadData. From then on, property
 * notifications decide which card is shown, and the PIN card's contents are rebuilt with Auto
 * Layout constraints each time it opens. SubmitAction copies the field text into the view model
 * and runs either the verify command or the save command.
 */
using AppKit;
using CoreGraphics;
using Ralmefen.SafeId.Authenticator.Mc.Helpers;
using Ralmefen.SafeId.Authenticator.Mc.Services;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.ViewModels;
using Foundation;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Ralmefen.SafeId.Authenticator.Mc
{
	[Register("SettingsViewController")]
	public partial class SettingsViewController : NSViewController
	{
		/// <summary>
		/// Resolved in the constructor and used for the whole life of the controller; every UI
		/// change below is driven by its property notifications.
		/// </summary>
		private SettingsHomeViewModel _viewModel;
		private PlatformService _platformService;
		/// <summary>
		/// The three secure fields are created in ViewDidLoad, not loaded from the designer
		/// outlets, and are re-added to ViewElementArea every time a card is rebuilt.
		/// </summary>
		private NSSecureTextField _currentPinTextField;
		private NSSecureTextField _newPinTextField;
		private NSSecureTextField _confirmPinTextField;
		private NSTextField _lblCurrentPin;
		private NSTextField _lblNewPin;
		private NSTextField _lblConfirmPin;
		/// <summary>
		/// Error labels placed under the new and confirm fields; their text comes from the
		/// validators' FirstError.
		/// </summary>
		private NSTextField _lblNewPinError;
		private NSTextField _lblConfirmPinError;
		private NSTextField _lblErrorMessage;
		/// <summary>
		/// Seven rule labels, stacked in index order: 0 length, 1 numbers, 2 lower, 3 upper, 4
		/// special, 5 sequences, 6 pairs, matching the slots filled in ViewModel_PropertyChanged.
		/// </summary>
		private NSTextField[] _validationMessages;

		public SettingsViewController(IntPtr handle) : base(handle)
		{
			_platformService = (PlatformService)BaseAppNavigation.Resolve<IPlatformService>();
			// The named parameter hands the object from the last navigation to the view model's
			// settingsAction constructor argument.
			_viewModel = BaseAppNavigation.Resolve<SettingsHomeViewModel>(new Autofac.NamedParameter("settingsAction", _platformService.LastNavigationObject));
			// Subscriptions happen before ViewDidLoad, so notifications can arrive before the
			// labels exist; the Pin and ConfirmPin handlers guard against that with null checks.
			_viewModel.PropertyChanged += ViewModel_PropertyChanged;
			_viewModel.Pin.PropertyChanged += Pin_PropertyChanged;
			_viewModel.ConfirmPin.PropertyChanged += ConfirmPin_PropertyChanged;
		}

		public override void ViewDidLoad()
		{
			base.ViewDidLoad();

			_platformService.ControlMenuItem(false, new List<string>());

			// Both cards start hidden because CheckIfPopupsVisible reads these Hidden flags; a
			// visible card would block every card button.
			ViewActionContainer.Hidden = true;
			ViewAppLockSettings.Hidden = true;

			// WantsLayer makes the views layer-backed, so Layer is non-null when its colour and
			// corner radius are set below.
			ViewActionContainer.WantsLayer = true;
			ViewAppLockSettings.WantsLayer = true;

			ViewActionContainer.Layer.BackgroundColor = NSColorHelper.GetSecondCardBackColor().CGColor;
			ViewAppLockSettings.Layer.BackgroundColor = NSColorHelper.GetSecondCardBackColor().CGColor;

			ViewActionContainer.Layer.CornerRadius = 10;
			ViewAppLockSettings.Layer.CornerRadius = 10;

			BtnCloseAction.Title = TextProvider.GetValue("cancel");
			ControlHelper.UpdateButtonStyle(BtnCloseAction);

			BtnMyAccounts.Title = TextProvider.GetValue("my_account");
			BtnMyIdentities.Title = TextProvider.GetValue("user_identities");
			BtnMyDevices.Title = TextProvider.GetValue("my_devices");
			BtnMyTokens.Title = TextProvider.GetValue("my_tokens");
			BtnAppPolicy.Title = TextProvider.GetValue("app_policy");
			BtnClockSettings.Title = TextProvider.GetValue("time_settings");
			BtnPinSetup.Title = TextProvider.GetValue("pin_setup");
			BtnAppLockSetup.Title = TextProvider.GetValue("app_lock_setup");
			BtnHelp.Title = TextProvider.GetValue("help");
			BtnAbout.Title = TextProvider.GetValue("about");

			// The current-PIN and confirm fields take SubmitAction as their key-down callback; the
			// new-PIN field is built without one.
			_currentPinTextField = ControlHelper.GetAKeyDownSecureTextField(SubmitAction);
			_newPinTextField = ControlHelper.GetASecureTextField();

			// Each edit pushes the text into Pin and validates it, so errors update as the user
			// types; the label text is refreshed in Pin_PropertyChanged.
			_newPinTextField.Changed += (s, e) => { _viewModel.Pin.Value = _newPinTextField.StringValue; _viewModel.Pin.Validate(); };

			_confirmPinTextField = ControlHelper.GetAKeyDownSecureTextField(SubmitAction);

			// Same live validation for the confirmation, with the result shown through
			// ConfirmPin_PropertyChanged.
			_confirmPinTextField.Changed += (s, e) => { _viewModel.ConfirmPin.Value = _confirmPinTextField.StringValue; _viewModel.ConfirmPin.Validate(); };

			_lblCurrentPin = ControlHelper.GetALabel(TextProvider.GetValue("current_pin"), ControlHelper.LabelMedium);
			_lblNewPin = ControlHelper.GetALabel(TextProvider.GetValue("new_pin"), ControlHelper.LabelMedium);
			_lblConfirmPin = ControlHelper.GetALabel(TextProvider.GetValue("confirm_pin"), ControlHelper.LabelMedium);

			LblEnablePinAppLock.StringValue = TextProvider.GetValue("enable_app_pin_unlock");

			BtnAppLockClose.Title = TextProvider.GetValue("cancel");
			BtnAppLockSave.Title = TextProvider.GetValue("save");
			BtnShowPinSetup.Title = TextProvider.GetValue("setup_pin");

			LblNoPinSetup.StringValue = TextProvider.GetValue("pin_setup_required_message");
			LblAppLockTitle.StringValue = TextProvider.GetValue("manage_lock_options");

			ControlHelper.UpdateButtonStyle(BtnAppLockClose);
			ControlHelper.UpdateButtonStyle(BtnAppLockSave, false);
			ControlHelper.UpdateButtonStyle(BtnShowPinSetup, false);
			ControlHelper.UpdateButtonStyle(BtnAction, false);

			// Error labels start empty and use the error colour; their text arrives later from the
			// view model or the validators.
			_lblErrorMessage = ControlHelper.GetALabel(string.Empty, ControlHelper.LabelMedium);
			_lblErrorMessage.TextColor = ControlHelper.GetErrorColor();

			_lblNewPinError = ControlHelper.GetALabel(string.Empty, ControlHelper.LabelMedium);
			_lblNewPinError.TextColor = ControlHelper.GetErrorColor();

			_lblConfirmPinError = ControlHelper.GetALabel(string.Empty, ControlHelper.LabelMedium);
			_lblConfirmPinError.TextColor = ControlHelper.GetErrorColor();

			// The array size and the loop bound must stay at seven, matching indexes 0 to 6 in
			// ViewModel_PropertyChanged and in the stacking loop of ShowCardForPinSettings.
			_validationMessages = new NSTextField[7];

			for (int i = 0; i < 7; i++)
			{
				_validationMessages[i] = ControlHelper.GetALabel(string.Empty, ControlHelper.LabelMedium);
			}

			// Called last so that any notifications raised while loading find every control
			// already created.
			_viewModel.LoadData();
		}

		/// <summary>
		/// Mirrors the ConfirmPin validator's first error into its label and hides the label when
		/// there is none; for example, a null FirstError gives empty text and Hidden true.
		/// </summary>
		private void ConfirmPin_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (_lblConfirmPinError == null)
				return;
			_lblConfirmPinError.StringValue = _viewModel.ConfirmPin.FirstError ?? string.Empty;
			_lblConfirmPinError.Hidden = string.IsNullOrEmpty(_viewModel.ConfirmPin.FirstError);
		}

		/// <summary>
		/// Same pattern for the new PIN: shows Pin.FirstError and hides the label when it is null
		/// or empty.
		/// </summary>
		private void Pin_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (_lblNewPinError == null)
				return;
			_lblNewPinError.StringValue = _viewModel.Pin.FirstError ?? string.Empty;
			_lblNewPinError.Hidden = string.IsNullOrEmpty(_viewModel.Pin.FirstError);
		}

		/// <summary>
		/// Routes view-model notifications by property name. Visibility changes rebuild or hide a
		/// card, and text properties go straight to their controls; null values become empty
		/// strings.
		/// </summary>
		private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "PinVerifyCardVisible":
					ShowCardForVerifyPin();
					break;
				case "ErrorMessage":
					_lblErrorMessage.StringValue = _viewModel.ErrorMessage ?? string.Empty;
					break;
				// Pin and ConfirmPin are deliberately ignored here because their own
				// PropertyChanged handlers update the error labels.
				case "Pin":
					break;
				case "ConfirmPin":
					break;
				case "ChangePinCardVisible":
					ShowCardForPinSettings();
					break;
				case "AppLockCardVisible":
					ShowAppLockSettings();
					break;
				case "PinCardTitle":
					LblActionDialogTitle.StringValue = _viewModel.PinCardTitle ?? string.Empty;
					break;
				case "PinCardButtonText":
					BtnAction.Title = _viewModel.PinCardButtonText ?? string.Empty;
					break;
				case "PinLengthValidationRule":
					// Each rule string has a fixed slot; changing an index also changes where that
					// rule appears in the stack.
					_validationMessages[0].StringValue = _viewModel.PinLengthValidationRule ?? string.Empty;
					break;
				case "PinNumbersValidationRule":
					_validationMessages[1].StringValue = _viewModel.PinNumbersValidationRule ?? string.Empty;
					break;
				case "PinLowerValidationRule":
					_validationMessages[2].StringValue = _viewModel.PinLowerValidationRule ?? string.Empty;
					break;
				case "PinUpperValidationRule":
					_validationMessages[3].StringValue = _viewModel.PinUpperValidationRule ?? string.Empty;
					break;
				case "PinSpecialValidationRule":
					_validationMessages[4].StringValue = _viewModel.PinSpecialValidationRule ?? string.Empty;
					break;
				case "PinSeqValidationRule":
					_validationMessages[5].StringValue = _viewModel.PinSeqValidationRule ?? string.Empty;
					break;
				case "PinPairsValidationRule":
					_validationMessages[6].StringValue = _viewModel.PinPairsValidationRule ?? string.Empty;
					break;
			}
		}

		/// <summary>
		/// Reads all three fields, even ones not on screen, and picks the command by which card is
		/// active: verify when PinVerifyCardVisible, otherwise save.
		/// </summary>
		private void SubmitAction()
		{
			_viewModel.CurrentPin = _currentPinTextField.StringValue;
			_viewModel.Pin.Value = _newPinTextField.StringValue;
			_viewModel.ConfirmPin.Value = _confirmPinTextField.StringValue;
			if (_viewModel.PinVerifyCardVisible)
			{
				_viewModel.VerifyPinForActionCommand.Execute(null);
			}
			else
			{
				_viewModel.SavePinChangesCommand.Execute(null);
			}
		}

		/// <summary>
		/// True while either overlay is showing; the card-button handlers use it to ignore clicks
		/// behind an open card.
		/// </summary>
		private bool CheckIfPopupsVisible()
		{
			return !ViewActionContainer.Hidden || !ViewAppLockSettings.Hidden;
		}

		/// <summary>
		/// The change-PIN and verify cards share ViewActionContainer. When this card is not wanted,
		/// the container stays visible only if the verify card still needs it.
		/// </summary>
		private void ShowCardForPinSettings()
		{
			if (!_viewModel.ChangePinCardVisible)
			{
				ViewActionContainer.Hidden = !_viewModel.PinVerifyCardVisible;
				return;
			}

			// Clears the previous card's subviews. Removing a view also drops the constraints that
			// reference it, so the rebuild does not stack duplicate constraints.
			foreach (var item in ViewElementArea.Subviews)
			{
				item.RemoveFromSuperview();
			}

			// In edit mode a current-PIN row is placed first. Otherwise the new-PIN label is
			// pinned to the top of the area, as chosen in constraint8.
			if (_viewModel.EditPinMode)
			{
				ViewElementArea.AddSubview(_lblCurrentPin);
				ViewElementArea.AddSubview(_currentPinTextField);

				var constraint = NSLayoutConstraint.Create(_lblCurrentPin, NSLayoutAttribute.Top, NSLayoutRelation.Equal, ViewElementArea, NSLayoutAttribute.Top, 1.0f, 10);
				var constraint1 = NSLayoutConstraint.Create(_lblCurrentPin, NSLayoutAttribute.Left, NSLayoutRelation.Equal, ViewElementArea, NSLayoutAttribute.Left, 1.0f, 10);
				var constraint2 = NSLayoutConstraint.Create(_lblCurrentPin, NSLayoutAttribute.Right, NSLayoutRelation.Equal, ViewElementArea, NSLayoutAttribute.Right, 1.0f, -10);
				// Heights are fixed: 16 for labels and 22 for fields and messages, with 10 inset
				// on each side.
				var constraint3 = NSLayoutConstraint.Create(_lblCurrentPin, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1.0f, 16);

				ViewElementArea.AddConstraints(new NSLayoutConstraint[] { constraint, constraint1, constraint2, constraint3 });

				var constraint4 = NSLayoutConstraint.Create(_currentPinTextField, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _lblCurrentPin, NSLayoutAttribute.Bottom, 1.0f, 5);
				var constraint5 = NSLayoutConstraint.Create(_currentPinTextField, NSLayoutAttribute.Left, NSLayoutRelation.Equal, ViewElementArea, NSLayoutAttribute.Left, 1.0f, 10);
				var constraint6 = NSLayoutConstraint.Create(_currentPinTextField, NSLayoutAttribute.Right, NSLayoutRelation.Equal, ViewElementArea, NSLayoutAttribute.Right, 1.0f, -10);
				var constraint7 = NSLayoutConstraint.Create(_currentPinTextField, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1.0f, 22);

				ViewElementArea.AddConstraints(new NSLayoutConstraint[] { constraint4, constraint5, constraint6, constraint7 });

				// Chains Tab order from current to new PIN; the chain continues to the confirm
				// field further down.
				_currentPinTextField.NextKeyView = _newPinTextField;
			}

			ViewElementArea.AddSubview(_lblNewPin);
			ViewElementArea.AddSubview(_newPinTextField);

			// Worked stack in edit mode: current label 10–26, field 31–53, new label 63–79, new
			// field 84–106, error 111–133. Without edit mode every value drops by 53, so the new
			// label starts at 10.
			var constraint8 = NSLayoutConstraint.Create(_lblNewPin, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _viewModel.EditPinMode ? _currentPinTextField : ViewElementArea, _viewModel.EditPinMode ? NSLayoutAttribute.Bottom : NSLayoutAttribute.Top, 1.0f, 10);
			var constraint9 = NSLayoutConstraint.Create(_lblNewPin, NSLayoutAttribute.Left, NSLayoutRelation.Equal, ViewElementArea, NSLayoutAttribute.Left, 1.0f, 10);
			var constraint10 = NSLayoutConstraint.Create(_lblNewPin, NSLayoutAttribute.Right, NSLayoutRelation.Equal, ViewElementArea, NSLayoutAttribute.Right, 1.0f, -10);
			var constraint11 = NSLayoutConstraint.Create(_lblNewPin, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1.0f, 16);

			ViewElementArea.AddConstraints(new NSLayoutConstraint[] { constraint8, constraint9, constraint10, constraint11 });

			var constraint12 = NSLayoutConstraint.Create(_newPinTextField, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _lblNewPin, NSLayoutAttribute.Bottom, 1.0f, 5);
			var constraint13 = NSLayoutConstraint.Create(_newPinTextField, NSLayoutAttribute.Left, NSLayoutRelation.Equal, ViewElementArea, NSLayoutAttribute.Left, 1.0f, 10);
			var constraint14 = NSLayoutConstraint.Create(_newPinTextField, NSLayoutAttribute.Right, NSLayoutRelation.Equal, ViewElementArea, NSLayoutAttribute.Right, 1.0f, -10);
			var constraint15 = NSLayoutConstraint.Create(_newPinTextField, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1.0f, 22);

			ViewElementArea.AddConstraints(new NSLayoutConstraint[] { constraint12, constraint13, constraint14, constraint15 });

			AddValidationLabelToSubViewWithConstraints(_lblNewPinError, _newPinTextField, 5);
			// Hidden views still take part in Auto Layout, so the error label keeps its 22-point
			// slot and the rows below it do not shift when an error appears.
			_lblNewPinError.Hidden = true;

			ViewElementArea.AddSubview(_lblConfirmPin);
			ViewElementArea.AddSubview(_confirmPinTextField);

			_newPinTextField.NextKeyView = _confirmPinTextField;

			// The confirm label hangs from the new-PIN error label rather than from the field. In
			// edit mode its top is 143, and the confirm field spans 164–186.
			var constraint16 = NSLayoutConstraint.Create(_lblConfirmPin, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _lblNewPinError, NSLayoutAttribute.Bottom, 1.0f, 10);
			var constraint17 = NSLayoutConstraint.Create(_lblConfirmPin, NSLayoutAttribute.Left, NSLayoutRelation.Equal, ViewElementArea, NSLayoutAttribute.Left, 1.0f, 10);
			var constraint18 = NSLayoutConstraint.Create(_lblConfirmPin, NSLayoutAttribute.Right, NSLayoutRelation.Equal, ViewElementArea, NSLayoutAttribute.Right, 1.0f, -10);
			var constraint19 = NSLayoutConstraint.Create(_lblConfirmPin, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1.0f, 16);

			ViewElementArea.AddConstraints(new NSLayoutConstraint[] { constraint16, constraint17, constraint18, constraint19 });

			var constraint20 = NSLayoutConstraint.Create(_confirmPinTextField, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _lblConfirmPin, NSLayoutAttribute.Bottom, 1.0f, 5);
			var constraint21 = NSLayoutConstraint.Create(_confirmPinTextField, NSLayoutAttribute.Left, NSLayoutRelation.Equal, ViewElementArea, NSLayoutAttribute.Left, 1.0f, 10);
			var constraint22 = NSLayoutConstraint.Create(_confirmPinTextField, NSLayoutAttribute.Right, NSLayoutRelation.Equal, ViewElementArea, NSLayoutAttribute.Right, 1.0f, -10);
			var constraint23 = NSLayoutConstraint.Create(_confirmPinTextField, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1.0f, 22);

			ViewElementArea.AddConstraints(new NSLayoutConstraint[] { constraint20, constraint21, constraint22, constraint23 });

			AddValidationLabelToSubViewWithConstraints(_lblConfirmPinError, _confirmPinTextField, 5);
			_lblConfirmPinError.Hidden = true;

			ViewElementArea.AddSubview(_lblErrorMessage);

			// The general error message sits under the confirm error label; in edit mode it spans
			// 223–245.
			var constraint24 = NSLayoutConstraint.Create(_lblErrorMessage, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _lblConfirmPinError, NSLayoutAttribute.Bottom, 1.0f, 10);
			var constraint25 = NSLayoutConstraint.Create(_lblErrorMessage, NSLayoutAttribute.Left, NSLayoutRelation.Equal, ViewElementArea, NSLayoutAttribute.Left, 1.0f, 10);
			var constraint26 = NSLayoutConstraint.Create(_lblErrorMessage, NSLayoutAttribute.Right, NSLayoutRelation.Equal, ViewElementArea, NSLayoutAttribute.Right, 1.0f, -10);
			var constraint27 = NSLayoutConstraint.Create(_lblErrorMessage, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1.0f, 22);

			ViewElementArea.AddConstraints(new NSLayoutConstraint[] { constraint24, constraint25, constraint26, constraint27 });

			// The first rule label goes under the error message and each later one under the
			// previous label, 10 apart; in edit mode label 0 starts at 255 and label 6 ends at
			// 469.
			for (int i = 0; i < 7; i++)
			{
				if (i == 0)
				{
					AddValidationLabelToSubViewWithConstraints(_validationMessages[i], _lblErrorMessage);
				}
				else
				{
					AddValidationLabelToSubViewWithConstraints(_validationMessages[i], _validationMessages[i - 1]);
				}
			}

			ViewActionContainer.Hidden = false;
		}

		/// <summary>
		/// Adds a label under `top` with the given gap, 10-point side insets and a height of 22.
		/// `top` must already be in ViewElementArea so both views share an ancestor for the
		/// constraint.
		/// </summary>
		private void AddValidationLabelToSubViewWithConstraints(NSTextField label, NSObject top, int topGap = 10)
		{
			ViewElementArea.AddSubview(label);

			var constraint = NSLayoutConstraint.Create(label, NSLayoutAttribute.Top, NSLayoutRelation.Equal, top, NSLayoutAttribute.Bottom, 1.0f, topGap);
			var constraint1 = NSLayoutConstraint.Create(label, NSLayoutAttribute.Left, NSLayoutRelation.Equal, ViewElementArea, NSLayoutAttribute.Left, 1.0f, 10);
			var constraint2 = NSLayoutConstraint.Create(label, NSLayoutAttribute.Right, NSLayoutRelation.Equal, ViewElementArea, NSLayoutAttribute.Right, 1.0f, -10);
			var constraint3 = NSLayoutConstraint.Create(label, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1.0f, 22);

			ViewElementArea.AddConstraints(new NSLayoutConstraint[] { constraint, constraint1, constraint2, constraint3 });
		}

		/// <summary>
		/// Builds the verify card, which holds only the current-PIN row and the error message. When
		/// hidden, the shared container stays open only if the change-PIN card still needs it.
		/// </summary>
		private void ShowCardForVerifyPin()
		{
			if (!_viewModel.PinVerifyCardVisible)
			{
				ViewActionContainer.Hidden = !_viewModel.ChangePinCardVisible;
				return;
			}

			foreach (var item in ViewElementArea.Subviews)
			{
				item.RemoveFromSuperview();
			}

			// Cleared because this card does not use the PinCardTitle text that the change-PIN
			// card shows.
			LblActionDialogTitle.StringValue = string.Empty;
			ViewElementArea.AddSubview(_lblCurrentPin);
			ViewElementArea.AddSubview(_currentPinTextField);

			var constraint1 = NSLayoutConstraint.Create(_lblCurrentPin, NSLayoutAttribute.Top, NSLayoutRelation.Equal, ViewElementArea, NSLayoutAttribute.Top, 1.0f, 10);
			var constraint2 = NSLayoutConstraint.Create(_lblCurrentPin, NSLayoutAttribute.Left, NSLayoutRelation.Equal, ViewElementArea, NSLayoutAttribute.Left, 1.0f, 10);
			var constraint3 = NSLayoutConstraint.Create(_lblCurrentPin, NSLayoutAttribute.Right, NSLayoutRelation.Equal, ViewElementArea, NSLayoutAttribute.Right, 1.0f, -10);
			var constraint4 = NSLayoutConstraint.Create(_lblCurrentPin, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1.0f, 16);

			ViewElementArea.AddConstraints(new NSLayoutConstraint[] { constraint1, constraint2, constraint3, constraint4 });

			var constraint5 = NSLayoutConstraint.Create(_currentPinTextField, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _lblCurrentPin, NSLayoutAttribute.Bottom, 1.0f, 5);
			var constraint6 = NSLayoutConstraint.Create(_currentPinTextField, NSLayoutAttribute.Left, NSLayoutRelation.Equal, ViewElementArea, NSLayoutAttribute.Left, 1.0f, 10);
			var constraint7 = NSLayoutConstraint.Create(_currentPinTextField, NSLayoutAttribute.Right, NSLayoutRelation.Equal, ViewElementArea, NSLayoutAttribute.Right, 1.0f, -10);
			var constraint8 = NSLayoutConstraint.Create(_currentPinTextField, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1.0f, 22);

			ViewElementArea.AddConstraints(new NSLayoutConstraint[] { constraint5, constraint6, constraint7, constraint8 });


			ViewElementArea.AddSubview(_lblErrorMessage);

			// Here the error message hangs directly under the current-PIN field, 10 points below
			// it.
			var constraint9 = NSLayoutConstraint.Create(_lblErrorMessage, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _currentPinTextField, NSLayoutAttribute.Bottom, 1.0f, 10);
			var constraint10 = NSLayoutConstraint.Create(_lblErrorMessage, NSLayoutAttribute.Left, NSLayoutRelation.Equal, ViewElementArea, NSLayoutAttribute.Left, 1.0f, 10);
			var constraint11 = NSLayoutConstraint.Create(_lblErrorMessage, NSLayoutAttribute.Right, NSLayoutRelation.Equal, ViewElementArea, NSLayoutAttribute.Right, 1.0f, -10);
			var constraint12 = NSLayoutConstraint.Create(_lblErrorMessage, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1.0f, 22);

			ViewElementArea.AddConstraints(new NSLayoutConstraint[] { constraint9, constraint10, constraint11, constraint12 });

			ViewActionContainer.Hidden = false;
		}

		/// <summary>
		/// Shows or hides the app-lock card. With EditPinMode set, it shows the lock switch;
		/// otherwise it shows the PIN-setup-required message and the setup button.
		/// </summary>
		private void ShowAppLockSettings()
		{
			if (!_viewModel.AppLockCardVisible)
			{
				ViewAppLockSettings.Hidden = true;
				return;
			}

			if (_viewModel.EditPinMode)
			{
				// Maps the flag to the switch state, 1 for on and 0 for off;
				// AppLockSettingsSaveClick reads it back with the same rule.
				SwitchPinLock.State = _viewModel.AppPinLockEnabled ? 1 : 0;

				LblNoPinSetup.Hidden = true;
				BtnShowPinSetup.Hidden = true;

				LblEnablePinAppLock.Hidden = false;
				SwitchPinLock.Hidden = false;
			}
			else
			{
				LblNoPinSetup.Hidden = false;
				BtnShowPinSetup.Hidden = false;

				LblEnablePinAppLock.Hidden = true;
				SwitchPinLock.Hidden = true;
			}

			ViewAppLockSettings.Hidden = false;
		}

		/// <summary>
		/// This and the other card buttons return early while an overlay is open, then pass a fixed
		/// key string to CardItemClickedCommand.
		/// </summary>
		partial void AboutClick(NSObject sender)
		{
			if (CheckIfPopupsVisible())
			{
				return;
			}

			_viewModel.CardItemClickedCommand.Execute("about");
		}

		/// <summary>
		/// Only asks the view model to hide the card; the container is actually hidden when the
		/// resulting visibility notifications reach the Show methods.
		/// </summary>
		partial void ActionDialogClose(NSObject sender)
		{
			_viewModel.HidePopupCommand.Execute(null);
		}

		partial void ActionDialogSubmit(NSObject sender)
		{
			SubmitAction();
		}

		partial void AppLockDialogCloseClick(NSObject sender)
		{
			_viewModel.HideAppLockSettingsCardCommand.Execute(null);
		}

		partial void AppLockSettingsClick(NSObject sender)
		{
			if (CheckIfPopupsVisible())
			{
				return;
			}

			_viewModel.CardItemClickedCommand.Execute("lock_card");
		}

		partial void AppLockSettingsSaveClick(NSObject sender)
		{
			// The switch state is copied into the view model before the save command runs, so the
			// command sees the user's choice.
			_viewModel.AppPinLockEnabled = SwitchPinLock.State == 1;
			_viewModel.SaveAppLockSettingsCommand.Execute(null);
		}

		/// <summary>
		/// Opens the PIN card with the same "pin_card" key as ShowPinSetupClick, but only when no
		/// overlay is open.
		/// </summary>
		partial void AppPinSetupClick(NSObject sender)
		{
			if (CheckIfPopupsVisible())
			{
				return;
			}

			_viewModel.CardItemClickedCommand.Execute("pin_card");
		}

		partial void AppPolicyClick(NSObject sender)
		{
			if (CheckIfPopupsVisible())
			{
				return;
			}

			_viewModel.CardItemClickedCommand.Execute("app_policy");
		}

		partial void ClockSettingsClick(NSObject sender)
		{
			if (CheckIfPopupsVisible())
			{
				return;
			}

			_viewModel.CardItemClickedCommand.Execute("sys_time");
		}

		partial void HelpClick(NSObject sender)
		{
			if (CheckIfPopupsVisible())
			{
				return;
			}

			_viewModel.CardItemClickedCommand.Execute("help");
		}

		partial void IdentitiesClick(NSObject sender)
		{
			if (CheckIfPopupsVisible())
			{
				return;
			}

			_viewModel.CardItemClickedCommand.Execute("user_identities");
		}

		partial void MyAccountsClick(NSObject sender)
		{
			if (CheckIfPopupsVisible())
			{
				return;
			}

			_viewModel.CardItemClickedCommand.Execute("my_account");
		}

		partial void MyDevicesClick(NSObject sender)
		{
			if (CheckIfPopupsVisible())
			{
				return;
			}

			_viewModel.CardItemClickedCommand.Execute("user_devices");
		}

		partial void MyTokensClick(NSObject sender)
		{
			if (CheckIfPopupsVisible())
			{
				return;
			}

			_viewModel.CardItemClickedCommand.Execute("my_tokens");
		}

		/// <summary>
		/// No overlay check here: BtnShowPinSetup is only unhidden while the app-lock card is open,
		/// so CheckIfPopupsVisible would always block this click.
		/// </summary>
		partial void ShowPinSetupClick(NSObject sender)
		{
			_viewModel.CardItemClickedCommand.Execute("pin_card");
		}
	}
}
