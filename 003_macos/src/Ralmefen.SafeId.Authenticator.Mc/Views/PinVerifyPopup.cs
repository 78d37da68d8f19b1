/*
 * Shows a PIN and/or server-OTP verification overlay on top of a parent view and drives it
 * entirely from the view model's PropertyChanged events. When VisiblePopup becomes true,
 * GenerateUI builds the overlay from the view model's current display flags. When it becomes
 * false, the overlay is removed so the next show rebuilds it. ErrorMessage changes are copied into
 * a red label. Every submit path (the Return key in a field, or the verify button) first copies
 * the field texts into Pin and ServerOtp, then runs VerifyCommand. The two text field subclasses
 * below call a callback when Return or Enter is released.
 */
using System;

using Foundation;
using AppKit;
using CoreGraphics;
using Ralmefen.SafeId.Authenticator.Mc.Helpers;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.ViewModels;
using System.Collections.Generic;


namespace Ralmefen.SafeId.Authenticator.Mc.Views
{
    /// <summary>
    /// One instance serves one view model and one parent view; it keeps references to the controls
    /// it built so the callbacks and the error updates can reach them later.
    /// </summary>
    public class PinVerifyPopup
	{
        /// <summary>
        /// Null means no overlay is built; GenerateUI returns at once while it is non-null, and the
        /// hide path resets it.
        /// </summary>
        NSView _view = null;
        /// <summary>
        /// Assigned only in GenerateUI, so ErrorMessage changes that arrive before the first show
        /// are not written anywhere.
        /// </summary>
        NSTextField _errorMessage;
        /// <summary>
        /// Null when the view model's DisplayPin was false at build time; the submit callbacks read
        /// it with ?. so a missing field sends a null Pin.
        /// </summary>
        NSTextField _txtPin;
        NSTextField _txtServerOTP;

        PinVerifyViewModel _verifyViewModel;
        NSView _parent;

        /// <summary>
        /// Nothing is drawn here; the overlay first appears when the view model raises VisiblePopup
        /// with a true value.
        /// </summary>
        public PinVerifyPopup(PinVerifyViewModel verifyViewModel, NSView parent)
        {
            _verifyViewModel = verifyViewModel;
            _parent = parent;
            this._verifyViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        void GenerateUI()
        {
            // Guards against stacking a second overlay when VisiblePopup is raised as true again
            // while one is already shown.
            if (_view != null)
                return;
            // Base height for the verify button, cancel button, error label and margins; each
            // input section adds 52 and the biometric button adds 34, e.g. PIN plus OTP plus
            // biometric gives 160 + 52 + 52 + 34 = 298.
            int height = 160;

            _view = new NSView();
            _view.WantsLayer = true;
            // Translucent backdrop filling the whole parent, so the content behind stays visible
            // but covered.
            _view.Layer.BackgroundColor = NSColor.FromRgba(30, 30, 30, 100).CGColor;
            _view.TranslatesAutoresizingMaskIntoConstraints = false;
            _view.SetContentHuggingPriorityForOrientation(250, NSLayoutConstraintOrientation.Horizontal);
            _view.SetContentHuggingPriorityForOrientation(250, NSLayoutConstraintOrientation.Vertical);
            _view.SetContentCompressionResistancePriority(250, NSLayoutConstraintOrientation.Horizontal);
            _view.SetContentCompressionResistancePriority(250, NSLayoutConstraintOrientation.Vertical);

            NSView popView = new NSView();
            popView.WantsLayer = true;
            popView.Layer.BackgroundColor = NSColor.WindowBackground.CGColor;
            popView.Layer.CornerRadius = 8;
            popView.TranslatesAutoresizingMaskIntoConstraints = false;
            popView.SetContentHuggingPriorityForOrientation(250, NSLayoutConstraintOrientation.Horizontal);
            popView.SetContentHuggingPriorityForOrientation(250, NSLayoutConstraintOrientation.Vertical);
            popView.SetContentCompressionResistancePriority(250, NSLayoutConstraintOrientation.Horizontal);
            popView.SetContentCompressionResistancePriority(250, NSLayoutConstraintOrientation.Vertical);

            NSView bottomView = null;

            // The flags are read once per build; changing DisplayPin or DisplayServerOtp while
            // shown has no effect until the overlay is hidden and shown again.
            if(_verifyViewModel.DisplayPin)
            {
                var lblPin = ControlHelper.GetALabel(TextProvider.GetValue("please_enter_pin"), ControlHelper.LabelMedium, false, wordWrap: true, selectable: true);
                popView.AddSubview(lblPin);
                popView.AddConstraints(ControlHelper.GetConstraints(lblPin, new List<ControlHelper.ConstraintOption>
                    {
                        new ControlHelper.ConstraintOption{ Constraint = ControlHelper.Constraint.Top, SecondView = popView, Value = 40 },
                        new ControlHelper.ConstraintOption{ Constraint = ControlHelper.Constraint.Height, Value = ControlHelper.DefaultLabelHeight },
                        new ControlHelper.ConstraintOption{ Constraint = ControlHelper.Constraint.Left, SecondView = popView, Value = 20 },
                        new ControlHelper.ConstraintOption{ Constraint = ControlHelper.Constraint.Right, SecondView = popView, Value = 20 }
                    }));

                // When the OTP field is also shown, Return in the PIN field does nothing, so the
                // user must submit from the OTP field or the button and both values are present.
                _txtPin = ControlHelper.GetAKeyDownSecureTextField(() =>
                {
                    if (_verifyViewModel.DisplayServerOtp)
                        return;
                    _verifyViewModel.Pin = _txtPin?.StringValue;
                    _verifyViewModel.ServerOtp = _txtServerOTP?.StringValue;

                    _verifyViewModel.VerifyCommand?.Execute(null);
                }, enabled:true);
                popView.AddSubview(_txtPin);
                popView.AddConstraints(ControlHelper.GetConstraints(_txtPin, new List<ControlHelper.ConstraintOption>
                    {
                        new ControlHelper.ConstraintOption{ Constraint = ControlHelper.Constraint.TopBottom, SecondView = lblPin, Value = 5 },
                        new ControlHelper.ConstraintOption{ Constraint = ControlHelper.Constraint.Height, Value = ControlHelper.DefaultEditTextHeight },
                        new ControlHelper.ConstraintOption{ Constraint = ControlHelper.Constraint.Left, SecondView = popView, Value = 20 },
                        new ControlHelper.ConstraintOption{ Constraint = ControlHelper.Constraint.Right, SecondView = popView, Value = 20 }

                    }));
                // bottomView tracks the lowest input so the verify button can be anchored under
                // whichever field was built last.
                bottomView = _txtPin;
                height += 52;
            }
            else
                _txtPin = null;


            if(_verifyViewModel.DisplayServerOtp)
            {

                var lblServerOtp= ControlHelper.GetALabel(TextProvider.GetValue("please_enter_host_otp"), ControlHelper.LabelMedium, false, wordWrap: true, selectable: true);
                popView.AddSubview(lblServerOtp);
                popView.AddConstraints(ControlHelper.GetConstraints(lblServerOtp, new List<ControlHelper.ConstraintOption>
                    {
                        new ControlHelper.ConstraintOption{ Constraint = _txtPin == null ? ControlHelper.Constraint.Top :ControlHelper.Constraint.TopBottom, SecondView = _txtPin == null? popView: _txtPin, Value = _txtPin == null? 40: 10 },
                        new ControlHelper.ConstraintOption{ Constraint = ControlHelper.Constraint.Height, Value = ControlHelper.DefaultLabelHeight },
                        new ControlHelper.ConstraintOption{ Constraint = ControlHelper.Constraint.Left, SecondView = popView, Value = 20 },
                        new ControlHelper.ConstraintOption{ Constraint = ControlHelper.Constraint.Right, SecondView = popView, Value = 20 }
                    }));


                // Return in the OTP field always submits, sending the PIN text too when that field
                // exists.
                _txtServerOTP = ControlHelper.GetAKeyDownTextField(() =>
                {
                    _verifyViewModel.Pin = _txtPin?.StringValue;
                    _verifyViewModel.ServerOtp = _txtServerOTP?.StringValue;
                    _verifyViewModel.VerifyCommand?.Execute(null);
                }, enabled: true);
                popView.AddSubview(_txtServerOTP);
                popView.AddConstraints(ControlHelper.GetConstraints(_txtServerOTP, new List<ControlHelper.ConstraintOption>
                    {
                        new ControlHelper.ConstraintOption{ Constraint = ControlHelper.Constraint.TopBottom, SecondView = lblServerOtp, Value = 5 },
                        new ControlHelper.ConstraintOption{ Constraint = ControlHelper.Constraint.Height, Value = ControlHelper.DefaultEditTextHeight },
                        new ControlHelper.ConstraintOption{ Constraint = ControlHelper.Constraint.Left, SecondView = popView, Value = 20 },
                        new ControlHelper.ConstraintOption{ Constraint = ControlHelper.Constraint.Right, SecondView = popView, Value = 20 }

                    }));

                bottomView = _txtServerOTP;
                height += 52;
            }
            else
                _txtServerOTP = null;
            // With neither input displayed, nothing is added to the parent; _view is already set,
            // so later builds stop at the guard until a hide resets it.
            if (bottomView == null)
                return;
            var btnVerify = ControlHelper.GetAButton(TextProvider.GetValue("verify"));
            btnVerify.Activated += (s,e) =>
            {
                // Field texts are copied into the view model before the command runs, so the
                // command sees what is typed now, not values from earlier.
                _verifyViewModel.Pin = _txtPin?.StringValue;
                _verifyViewModel.ServerOtp = _txtServerOTP?.StringValue;
                _verifyViewModel.VerifyCommand?.Execute(null);
                ((NSButton)s).Bordered = true;  // prevent linker warning https://bugzilla.xamarin.com/show_bug.cgi?id=56094
                ((NSButton)s).Bordered = false; // prevent linker warning https://bugzilla.xamarin.com/show_bug.cgi?id=56094
            };
            popView.AddSubview(btnVerify);
            popView.AddConstraints(ControlHelper.GetConstraints(btnVerify, new List<ControlHelper.ConstraintOption>
                {
                    new ControlHelper.ConstraintOption{ Constraint = ControlHelper.Constraint.TopBottom, SecondView = bottomView, Value = 10 },
                    new ControlHelper.ConstraintOption{ Constraint = ControlHelper.Constraint.Left, SecondView = popView, Value = 20 },
                    new ControlHelper.ConstraintOption{ Constraint = ControlHelper.Constraint.Right, SecondView = popView, Value = 20 },
                    new ControlHelper.ConstraintOption{ Constraint = ControlHelper.Constraint.Height, Value = ControlHelper.DefaultButtonHeight }
                }));
            // The cancel button is chained under the biometric button when that is shown,
            // otherwise directly under verify.
            var nextViewToCancelButton = btnVerify;
            // The biometric button needs both the flag and a non-empty message, because the
            // message is also the button's title.
            if(_verifyViewModel.BothUnlockAvailable && !string.IsNullOrEmpty(_verifyViewModel.BioUnlockMessage))
            {
                var btnaccess = ControlHelper.GetAButton(_verifyViewModel.BioUnlockMessage);
                btnaccess.Activated += (s, e) =>
                {
                    // The biometric path does not read or copy the PIN or OTP fields.
                    _verifyViewModel.BiometricUnlockCommand.Execute(null);
                    ((NSButton)s).Bordered = true;  // prevent linker warning https://bugzilla.xamarin.com/show_bug.cgi?id=56094
                    ((NSButton)s).Bordered = false; // prevent linker warning https://bugzilla.xamarin.com/show_bug.cgi?id=56094
                };
                popView.AddSubview(btnaccess);
                popView.AddConstraints(ControlHelper.GetConstraints(btnaccess, new List<ControlHelper.ConstraintOption>
                    {
                        new ControlHelper.ConstraintOption{ Constraint = ControlHelper.Constraint.TopBottom, SecondView = btnVerify, Value = 10 },
                        new ControlHelper.ConstraintOption{ Constraint = ControlHelper.Constraint.Left, SecondView = popView, Value = 20 },
                        new ControlHelper.ConstraintOption{ Constraint = ControlHelper.Constraint.Right, SecondView = popView, Value = 20 },
                        new ControlHelper.ConstraintOption{ Constraint = ControlHelper.Constraint.Height, Value = ControlHelper.DefaultButtonHeight }
                    }));
                nextViewToCancelButton=btnaccess;
                // Only 34 is added for this button, unlike the 52 per input section.
                height += 34;
            }

            var btnCancel = ControlHelper.GetAButton(TextProvider.GetValue("cancel"), isNegative:true);
            btnCancel.Activated += (s, e) =>
            {
                // Cancel only runs the command; hiding the overlay happens only if the view model
                // later raises VisiblePopup as false.
                _verifyViewModel.CancelCommand?.Execute(null);
                ((NSButton)s).Bordered = true;  // prevent linker warning https://bugzilla.xamarin.com/show_bug.cgi?id=56094
                ((NSButton)s).Bordered = false; // prevent linker warning https://bugzilla.xamarin.com/show_bug.cgi?id=56094
            };
            popView.AddSubview(btnCancel);
            popView.AddConstraints(ControlHelper.GetConstraints(btnCancel, new List<ControlHelper.ConstraintOption>
                {
                    new ControlHelper.ConstraintOption{ Constraint = ControlHelper.Constraint.TopBottom, SecondView = nextViewToCancelButton, Value = 10 },
                    new ControlHelper.ConstraintOption{ Constraint = ControlHelper.Constraint.Left, SecondView = popView, Value = 20 },
                    new ControlHelper.ConstraintOption{ Constraint = ControlHelper.Constraint.Right, SecondView = popView, Value = 20 },
                    new ControlHelper.ConstraintOption{ Constraint = ControlHelper.Constraint.Height, Value = ControlHelper.DefaultButtonHeight }
                }));


            // Starts empty and takes text only through the ErrorMessage case of the property
            // handler.
            _errorMessage = ControlHelper.GetALabel(string.Empty, ControlHelper.LabelMedium, false, true, true, true);
            _errorMessage.TextColor = ControlHelper.GetErrorColor();
            // Priorities of 240, below the 250 used for the containers, let this label stretch or
            // shrink to absorb the space left between the cancel button and the fixed-height card
            // bottom.
            _errorMessage.SetContentHuggingPriorityForOrientation(240, NSLayoutConstraintOrientation.Horizontal);
            _errorMessage.SetContentHuggingPriorityForOrientation(240, NSLayoutConstraintOrientation.Vertical);
            _errorMessage.SetContentCompressionResistancePriority(240, NSLayoutConstraintOrientation.Horizontal);
            _errorMessage.SetContentCompressionResistancePriority(240, NSLayoutConstraintOrientation.Vertical);
            popView.AddSubview(_errorMessage);
            popView.AddConstraints(ControlHelper.GetConstraints(_errorMessage, new List<ControlHelper.ConstraintOption>
                {
                    new ControlHelper.ConstraintOption{ Constraint = ControlHelper.Constraint.TopBottom, SecondView = btnCancel, Value = 10 },
                    new ControlHelper.ConstraintOption{ Constraint = ControlHelper.Constraint.Bottom, SecondView = popView, Value = -5 },
                    new ControlHelper.ConstraintOption{ Constraint = ControlHelper.Constraint.Left, SecondView = popView, Value = 20 },
                    new ControlHelper.ConstraintOption{ Constraint = ControlHelper.Constraint.Right, SecondView = popView, Value = 20 }
                }));

            _view.AddSubview(popView);
            _view.AddConstraints(ControlHelper.GetConstraints(popView, new List<ControlHelper.ConstraintOption>
                {
                    new ControlHelper.ConstraintOption{ Constraint = ControlHelper.Constraint.MiddleV, SecondView = _view, Value = -100 },
                    new ControlHelper.ConstraintOption{ Constraint = ControlHelper.Constraint.Height, Value = height },
                    new ControlHelper.ConstraintOption{ Constraint = ControlHelper.Constraint.Left, SecondView = _view, Value = 10 },
                    new ControlHelper.ConstraintOption{ Constraint = ControlHelper.Constraint.Right, SecondView = _view, Value = 10 }
                }));

            // The overlay is pinned to all four edges of the parent so it blocks the whole parent
            // area.
            _parent.AddSubview(_view);
            _parent.AddConstraints(ControlHelper.GetConstraints(_view, new List<ControlHelper.ConstraintOption>
            {
                new ControlHelper.ConstraintOption{ Constraint = ControlHelper.Constraint.Top, SecondView = _parent, Value = 0},
                new ControlHelper.ConstraintOption{ Constraint = ControlHelper.Constraint.Bottom, SecondView = _parent, Value = 0},
                new ControlHelper.ConstraintOption{ Constraint = ControlHelper.Constraint.Left, SecondView = _parent, Value = 0},
                new ControlHelper.ConstraintOption{ Constraint = ControlHelper.Constraint.Right, SecondView = _parent, Value = 0}
            }));

        }


        void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // A null message is shown as an empty label, which clears any earlier error.
                case "ErrorMessage":
                    if(_errorMessage != null)
                        _errorMessage.StringValue = _verifyViewModel.ErrorMessage ?? string.Empty;
                    break;
                case "VisiblePopup":
                    if (!_verifyViewModel.VisiblePopup)
                    {
                        try // Code Analysis wants this to be catched
                        {
                            // Resetting _view after removal is what lets the next show rebuild
                            // with the view model's current flags and texts.
                            _view?.RemoveFromSuperview();
                            _view = null;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {
                        try // Code Analysis wants this to be catched
                        {
                            // Build exceptions are swallowed, so a failed build shows nothing and
                            // leaves no error for the caller.
                            if(_parent != null)
                                GenerateUI();
                        }
                        catch (Exception)
                        {
                        }
                    }
                    break;
                default:
                    break;
            }
        }

    }

    /// <summary>
    /// Text field that calls a supplied action when Return or Enter is released; the constructor
    /// must be given a non-null action, because KeyUp calls it without a null check.
    /// </summary>
    public class ReturnKeyNSTextField : NSTextField
    {
        Action _returnCommandCallback;
        public ReturnKeyNSTextField(Action returnCommandCallback)
        {
            _returnCommandCallback = returnCommandCallback;
        }

        /// <summary>
        /// Acts on key release after the base class has handled the event, so the field's text
        /// already includes any edit made by this key stroke.
        /// </summary>
        public override void KeyUp(NSEvent theEvent)
        {
            base.KeyUp(theEvent);
            var keyCode = theEvent.KeyCode;
            // Only the two key codes named by KeyCodes trigger the callback; every other key is
            // left to the normal text handling.
            if (keyCode == KeyCodes.EnterCode || keyCode == KeyCodes.ReturnCode)
            {
                _returnCommandCallback.Invoke();
            }
        }
    }

    /// <summary>
    /// Same Return-key behaviour as ReturnKeyNSTextField but on a secure field, so the typed text
    /// is masked on screen.
    /// </summary>
    public class ReturnKeyNSSecureTextField : NSSecureTextField
    {
        Action _returnCommandCallback;
        public ReturnKeyNSSecureTextField(Action returnCommandCallback)
        {
            _returnCommandCallback = returnCommandCallback;
        }

        public override void KeyUp(NSEvent theEvent)
        {
            base.KeyUp(theEvent);
            var keyCode = theEvent.KeyCode;
            // As in the plain field, only EnterCode or ReturnCode releases trigger the callback,
            // and it runs once per release.
            if (keyCode == KeyCodes.EnterCode || keyCode == KeyCodes.ReturnCode)
            {
                _returnCommandCallback.Invoke();
            }
        }
    }
}
