/*
 * Builds a reset-confirmation overlay in code with AppKit and keeps it in step with an
 * AppResetViewModel. The constructor creates a semi-transparent dark backdrop and, inside it, a
 * rounded panel holding a title, a message, an accept checkbox, an error label, a spinner, and
 * Cancel and OK buttons. It then subscribes to the view model's PropertyChanged. User actions go
 * out as calls to SetAcceptCheck, CancelResetCommand and ResetAppCommand, and state comes back
 * through PropertyChanged, which updates the controls and detaches the overlay when DialogVisible
 * turns false. Callers show it with AddToView, which stretches the backdrop over the host view.
 */
using AppKit;
using CoreGraphics;
using Ralmefen.SafeId.Authenticator.Mc.Helpers;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.ViewModels;
using System.ComponentModel;

namespace Ralmefen.SafeId.Authenticator.Mc.Views
{
	public class ResetAppPopup
	{
		/// <summary>
		/// Full-size backdrop that every other control descends from, so removing it from its
		/// superview removes the whole dialog.
		/// </summary>
		private NSView _view;
		private NSTextField _errorMessage;
		private NSProgressIndicator _busyIndicator;
		private AppResetViewModel _viewModel;
		private NSButton _btnReset;
		private NSButton _chkAcceptReset;

		public ResetAppPopup(AppResetViewModel appResetViewModel)
		{
			_viewModel = appResetViewModel;

			_view = new NSView();
			_view.WantsLayer = true;
			_view.Layer.BackgroundColor = NSColor.FromRgba(30, 30, 30, 100).CGColor;
			// Layout is done with explicit constraints from AddToView and GenerateUI, which would
			// conflict with constraints generated from an autoresizing mask.
			_view.TranslatesAutoresizingMaskIntoConstraints = false;
			_view.SetContentHuggingPriorityForOrientation(250, NSLayoutConstraintOrientation.Horizontal);
			_view.SetContentHuggingPriorityForOrientation(250, NSLayoutConstraintOrientation.Vertical);
			_view.SetContentCompressionResistancePriority(250, NSLayoutConstraintOrientation.Horizontal);
			_view.SetContentCompressionResistancePriority(250, NSLayoutConstraintOrientation.Vertical);

			// Must run after _view exists, because GenerateUI adds the panel to it and assigns the
			// control fields the change handler uses.
			GenerateUI();

			_viewModel.PropertyChanged += AppResetViewModel_PropertyChanged;
		}

		/// <summary>
		/// Each case copies one view-model property onto its control. Property names not listed are
		/// ignored.
		/// </summary>
		private void AppResetViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(AppResetViewModel.ErrorMessage):
					if (_errorMessage is not null)
					{
						// A null message becomes an empty string, which clears the label instead
						// of leaving stale text.
						_errorMessage.StringValue = _viewModel.ErrorMessage ?? string.Empty;
						break;
					}
					break;
				case nameof(AppResetViewModel.IsBusy):
					if (_busyIndicator is not null)
					{
						// The spinner is shown and animated only while busy. When idle it is
						// hidden and stopped, so it takes no visible space in the panel.
						if (_viewModel.IsBusy)
						{
							_busyIndicator.Hidden = false;
							_busyIndicator.StartAnimation(null);
						}
						else
						{
							_busyIndicator.Hidden = true;
							_busyIndicator.StopAnimation(null);
						}
					}
					break;
				case nameof(AppResetViewModel.ResetButtonEnabled):
					if (_btnReset is not null)
					{
						_btnReset.Enabled = _viewModel.ResetButtonEnabled;
					}
					break;
				case nameof(AppResetViewModel.DialogVisible):
					// Only a change to false acts here. Setting DialogVisible back to true does
					// not re-add the view, so showing it again needs another AddToView call.
					if (_view != null && !_viewModel.DialogVisible)
					{
						_view.RemoveFromSuperview();
					}
					break;
				case nameof(AppResetViewModel.AcceptCheck):
					if (_chkAcceptReset != null)
					{
						// Mirrors the view-model flag back onto the checkbox, so clearing
						// AcceptCheck in the view model unticks the box.
						_chkAcceptReset.State = _viewModel.AcceptCheck ? NSCellStateValue.On : NSCellStateValue.Off;
					}
					break;
				default:
					break;
			}
		}

		public NSView SubView { get { return _view; } }
		public NSTextField ErrorMessage { get { return _errorMessage; } }
		public NSProgressIndicator BusyIndicator { get { return _busyIndicator; } }

		/// <summary>
		/// Pins all four edges of the backdrop to the host with zero offset, so the overlay covers
		/// the whole host view and resizes with it.
		/// </summary>
		public void AddToView(NSView view)
		{
			// Add to source view
			view.AddSubview(_view);

			// Fill source view
			view.AddConstraints(ControlHelper.GetConstraints(_view, new()
			{
				new() {  Constraint = ControlHelper.Constraint.Top, SecondView = view, Value = 0 },
				new() {  Constraint = ControlHelper.Constraint.Bottom, SecondView = view, Value = 0 },
				new() {  Constraint = ControlHelper.Constraint.Left, SecondView = view, Value = 0 },
				new() {  Constraint = ControlHelper.Constraint.Right, SecondView = view, Value = 0 },
			})
			);
		}

		private void GenerateUI()
		{
			var popupView = new NSView();
			popupView.WantsLayer = true;
			popupView.Layer.BackgroundColor = NSColor.WindowBackground.CGColor;
			popupView.Layer.CornerRadius = 8;
			popupView.TranslatesAutoresizingMaskIntoConstraints = false;
			popupView.SetContentHuggingPriorityForOrientation(250, NSLayoutConstraintOrientation.Horizontal);
			popupView.SetContentHuggingPriorityForOrientation(250, NSLayoutConstraintOrientation.Vertical);
			popupView.SetContentCompressionResistancePriority(250, NSLayoutConstraintOrientation.Horizontal);
			popupView.SetContentCompressionResistancePriority(250, NSLayoutConstraintOrientation.Vertical);

			_view.AddSubview(popupView);

			// The panel has a fixed height of 300 and no width constraint. Its width comes from
			// the 10-point left and right insets, and its vertical centre is offset by -100 from
			// the backdrop's centre.
			_view.AddConstraints(ControlHelper.GetConstraints(popupView, new()
			   {
					new() {  Constraint = ControlHelper.Constraint.MiddleV, SecondView = _view, Value = -100 },
					new() {  Constraint = ControlHelper.Constraint.Height, Value = 300},
					new() {  Constraint = ControlHelper.Constraint.Left, SecondView = _view, Value = 10 },
					new() {  Constraint = ControlHelper.Constraint.Right, SecondView = _view, Value = 10 },
			   })
		   );

			//Title
			var lbl = ControlHelper.GetALabel(TextProvider.GetValue("reset_app"), ControlHelper.LabelMedium, false, true, true, true);
			popupView.AddSubview(lbl);

			popupView.AddConstraints(ControlHelper.GetConstraints(lbl, new()
			{
				new() {  Constraint = ControlHelper.Constraint.Top, SecondView = popupView, Value = 10 },
				new() {  Constraint = ControlHelper.Constraint.Height, Value = ControlHelper.DefaultLabelHeight},
				new() { Constraint = ControlHelper.Constraint.Left, SecondView = popupView, Value = 20 },
				new() {  Constraint = ControlHelper.Constraint.Right, SecondView = popupView, Value = 20 },
			})
			);

			//Message
			var lblMessage = ControlHelper.GetALabel(TextProvider.GetValue("reset_app_msg"), ControlHelper.LabelSmall, false, true, true, false);
			popupView.AddSubview(lblMessage);

			// Each row below the title is chained to the one above it with a TopBottom constraint,
			// so changing one gap shifts every later row.
			popupView.AddConstraints(ControlHelper.GetConstraints(lblMessage, new()
		   {
				new() {  Constraint = ControlHelper.Constraint.TopBottom, SecondView = lbl, Value = 10 },
				new() { Constraint = ControlHelper.Constraint.MiddleH, SecondView = popupView, Value = 0 },
				new() { Constraint = ControlHelper.Constraint.Left, SecondView = popupView, Value = 20 },
				new() {  Constraint = ControlHelper.Constraint.Right, SecondView = popupView, Value = 20 },
		   })
		  );

			// Kept in a field so the change handler can set its state when AcceptCheck changes in
			// the view model.
			_chkAcceptReset = ControlHelper.GetACheckBox(TextProvider.GetValue("reset_app_accept_chk_msg"));
			_chkAcceptReset.Activated += (s, e) =>
			{
				// Reads State after AppKit has already toggled it for this click, so the view
				// model receives the new ticked value.
				_viewModel.SetAcceptCheck(_chkAcceptReset.State == NSCellStateValue.On);

				((NSButton)s).Bordered = true;
				((NSButton)s).Bordered = false;
			};
			popupView.AddSubview(_chkAcceptReset);

			popupView.AddConstraints(ControlHelper.GetConstraints(_chkAcceptReset, new()
		   {
				new() {  Constraint = ControlHelper.Constraint.TopBottom, SecondView = lblMessage, Value = 10 },
				new() { Constraint = ControlHelper.Constraint.MiddleH, SecondView = popupView, Value = 0 },
				new() { Constraint = ControlHelper.Constraint.Left, SecondView = popupView, Value = 20 },
				new() {  Constraint = ControlHelper.Constraint.Right, SecondView = popupView, Value = 20 },
		   })
		  );

			//Error message
			_errorMessage = ControlHelper.GetALabel(string.Empty, ControlHelper.LabelMedium, false, true, true, true);
			_errorMessage.TextColor = ControlHelper.GetErrorColor();
			popupView.AddSubview(_errorMessage);

			popupView.AddConstraints(ControlHelper.GetConstraints(_errorMessage, new()
			{
				new() {  Constraint = ControlHelper.Constraint.TopBottom, SecondView = _chkAcceptReset, Value = 40 },
				new() { Constraint = ControlHelper.Constraint.MiddleH, SecondView = popupView, Value = 0 },
				new() { Constraint = ControlHelper.Constraint.Left, SecondView = popupView, Value = 20 },
				new() {  Constraint = ControlHelper.Constraint.Right, SecondView = popupView, Value = 20 },
			})
			);

			//Busy indicator
			_busyIndicator = ControlHelper.GetAProgressSpinner();
			popupView.AddSubview(_busyIndicator);

			popupView.AddConstraints(ControlHelper.GetConstraints(_busyIndicator, new()
			{
				new() {  Constraint = ControlHelper.Constraint.TopBottom, SecondView = _errorMessage, Value = 10},
				new() {  Constraint = ControlHelper.Constraint.MiddleH, SecondView = popupView, Value = 0 },
				new() {  Constraint = ControlHelper.Constraint.Width, Value = ControlHelper.DefaultBusySize},
				new() {  Constraint = ControlHelper.Constraint.Height, Value = ControlHelper.DefaultBusySize},
			})
			);


			//Cancel button
			var btnCancel = ControlHelper.GetAButton(TextProvider.GetValue("cancel"), true);
			// Cancel hands control to the view model's command. The overlay closes only if that
			// command sets DialogVisible to false.
			btnCancel.Activated += (s, e) =>
			{
				_viewModel.CancelResetCommand.Execute(null);

				((NSButton)s).Bordered = true;
				((NSButton)s).Bordered = false;
			};
			popupView.AddSubview(btnCancel);

			popupView.AddConstraints(ControlHelper.GetConstraints(btnCancel, new()
			   {
					new() { Constraint = ControlHelper.Constraint.Right, SecondView = popupView, Value = 20},
					new() { Constraint = ControlHelper.Constraint.Bottom, SecondView =popupView, Value = -20},
					new() { Constraint = ControlHelper.Constraint.Width, Value = 120},
					new() { Constraint = ControlHelper.Constraint.Height, Value = ControlHelper.DefaultButtonHeight},
			   })
			);

			//Reset button
			_btnReset = ControlHelper.GetAButton(TextProvider.GetValue("ok"), false);
			_btnReset.Activated += (s, e) =>
			{
				// Runs the reset command with no parameter. Progress, errors and closing come back
				// only through PropertyChanged.
				_viewModel.ResetAppCommand.Execute(null);

				((NSButton)s).Bordered = true;
				((NSButton)s).Bordered = false;
			};
			// Set once here because PropertyChanged reports only later changes. Without it the
			// button would show its default enabled state until the first change.
			_btnReset.Enabled = _viewModel.ResetButtonEnabled;
			popupView.AddSubview(_btnReset);

			popupView.AddConstraints(ControlHelper.GetConstraints(_btnReset, new()
			{
				new() { Constraint = ControlHelper.Constraint.RightLeft, SecondView = btnCancel, Value = -20},
				new() { Constraint = ControlHelper.Constraint.Bottom, SecondView =popupView, Value = -20},
				new() { Constraint = ControlHelper.Constraint.Width, Value = 120},
				new() { Constraint = ControlHelper.Constraint.Height, Value = ControlHelper.DefaultButtonHeight},
			})
			);
		}
	}
}
