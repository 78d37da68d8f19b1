/*
 * Drives the macOS PIN login screen. The constructor resolves a PlatformService, a
 * LoginAppViewModel and an AppResetViewModel from BaseAppNavigation and subscribes to the view
 * model's PropertyChanged. ViewDidLoad sets the window title and menu state, then awaits the view
 * model's Init. When the view model sets ShowPin to true, PinView rebuilds the whole view in code.
 * The property handler then copies ErrorMessage, Pin and IsBusy into the controls that PinView
 * created. Both the PIN field's key-down callback and the unlock button copy the typed text into
 * Pin before running LoginCommand.
 */
using AppKit;
using Foundation;
using Ralmefen.SafeId.Authenticator.Mc.Helpers;
using Ralmefen.SafeId.Authenticator.Mc.Models;
using Ralmefen.SafeId.Authenticator.Mc.Services;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.ViewModels;
using System;
using System.Collections.Generic;

namespace Ralmefen.SafeId.Authenticator.Mc
{
    /// <summary>
    /// The Register attribute exposes the class to the Objective-C runtime under this name, so a
    /// storyboard or nib can create it through the IntPtr constructor.
    /// </summary>
    [Register("LoginViewController")]
    public class LoginViewController : NSViewController
    {
        #region Fields
        LoginAppViewModel _viewModel;
        PlatformService _platformService;
        /// <summary>
        /// _errorMessage, _txtPin and _busyIndicator stay null until PinView runs and are replaced
        /// each time it runs again.
        /// </summary>
        NSTextField _errorMessage;
        NSTextField _txtPin;
        NSProgressIndicator _busyIndicator;
        AppResetViewModel _appResetViewModel;
        #endregion Fields

        #region Constructors
        // Called when created from unmanaged code
        public LoginViewController(IntPtr handle) : base(handle)
        {
            // The explicit cast throws InvalidCastException if the registered IPlatformService is
            // not a PlatformService.
            _platformService = (PlatformService)BaseAppNavigation.Resolve<IPlatformService>();
            _viewModel = BaseAppNavigation.Resolve<LoginAppViewModel>();
            _appResetViewModel = BaseAppNavigation.Resolve<AppResetViewModel>();
            // The view model calls this delegate when it wants the reset dialog. Navigation goes
            // by the MacOnlyAppResetNavVM type, not by a view instance.
            _viewModel.ShowAppResetDialogCallback = async () =>
              {
                 await _platformService.NavigateToAsync(typeof(MacOnlyAppResetNavVM));
              };

            // The subscription is made in the constructor, before ViewDidLoad awaits Init. Any
            // property changes raised during Init, including ShowPin, therefore already reach the
            // handler.
            _viewModel.PropertyChanged += ViewModelPropertyChanged;
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Because this is async void, the override returns to AppKit at the first incomplete
        /// await. An exception from Init is raised on the synchronization context, not to the
        /// caller.
        /// </summary>
        public async override void ViewDidLoad()
        {
            base.ViewDidLoad();
            _platformService.ChangeTitleCallback(TextProvider.GetValue("login"));
            _platformService.ControlMenuItem(false, new List<string>());
            // The callback is assigned before Init runs, so it is already set if the view model
            // uses it during initialisation.
            _viewModel.FocusPinCallback = () =>
            {
            };
            await _viewModel.Init();
        }
        void ViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only the four property names below are handled; every other change is ignored.
            switch (e.PropertyName)
            {
                case nameof(_viewModel.ErrorMessage):

                    // The label exists only after PinView has run, so errors reported earlier are
                    // not shown here. A null message is displayed as an empty string.
                    if (_errorMessage != null)
                    {
                        _errorMessage.StringValue = _viewModel.ErrorMessage ?? string.Empty;
                    }
                    break;

                // This mirrors the view model's PIN into the secure field. When a PIN callback
                // sets Pin and the view model raises PropertyChanged, the same text is written
                // back into the field.
                case nameof(LoginAppViewModel.Pin):
                    _txtPin.StringValue = _viewModel.Pin;
                    break;

                case nameof(BaseViewModel.IsBusy):
                    // The spinner is visible and animating only while IsBusy is true; otherwise it
                    // is hidden and stopped.
                    if (_busyIndicator != null)
                    {
                        _busyIndicator.Hidden = !_viewModel.IsBusy;
                        if (_viewModel.IsBusy)
                            _busyIndicator.StartAnimation(null);
                        else
                            _busyIndicator.StopAnimation(null);
                    }
                    break;

                case nameof(_viewModel.ShowPin):
                    // A false ShowPin leaves the current view unchanged. Each true value rebuilds
                    // the controls from scratch.
                    if (_viewModel.ShowPin)
                        PinView();
                    break;
            }
        }
        void PinView()
        {
            // The loop re-reads Subviews on each pass and always removes index 0, so it empties
            // the view even though removal shrinks the array. Calling PinView again therefore
            // never stacks a second set of controls.
            while (View.Subviews.Length > 0)
            {
                View.Subviews[0].RemoveFromSuperview();
            }
            // The controls form one vertical chain: each is tied with a TopBottom constraint to
            // the one created just before it. Each control must exist before the next one refers
            // to it. The offsets from the top are 25 to the logo, then 10, 100, 20, 10, 10, 40 and
            // 10.
            var imgLogo = ControlHelper.GetAnImage(ControlHelper.DefaultLogoSize, ControlHelper.DefaultLogoSize, "ic_safeid_black", false);
            View.AddSubview(imgLogo);
            View.AddConstraints(ControlHelper.GetConstraints(imgLogo, new List<ControlHelper.ConstraintOption>
            {
                new ControlHelper.ConstraintOption{ Constraint= ControlHelper.Constraint.Top, SecondView=View, Value=25 },
                new ControlHelper.ConstraintOption{ Constraint= ControlHelper.Constraint.MiddleH, SecondView=View, Value=0 },
                new ControlHelper.ConstraintOption{ Constraint= ControlHelper.Constraint.Width, Value=ControlHelper.DefaultLogoSize },
                new ControlHelper.ConstraintOption{ Constraint= ControlHelper.Constraint.Height, Value=ControlHelper.DefaultLogoSize }
            }));
            var lblTitle = ControlHelper.GetALabel(TextProvider.GetValue("app_name"), ControlHelper.LabelLarge, true, true, true);
            View.AddSubview(lblTitle);
            View.AddConstraints(ControlHelper.GetConstraints(lblTitle, new List<ControlHelper.ConstraintOption>
            {
                new ControlHelper.ConstraintOption{ Constraint= ControlHelper.Constraint.TopBottom, SecondView=imgLogo, Value=10 },
                new ControlHelper.ConstraintOption{ Constraint= ControlHelper.Constraint.MiddleH, SecondView=View, Value=0 },
                new ControlHelper.ConstraintOption{ Constraint= ControlHelper.Constraint.Left, SecondView=View, Value=ControlHelper.DefaultMarginH },
                new ControlHelper.ConstraintOption{ Constraint= ControlHelper.Constraint.Right, SecondView=View, Value=ControlHelper.DefaultMarginH }
            }));
            var lblPin = ControlHelper.GetALabel(TextProvider.GetValue("enter_pin"), ControlHelper.LabelMedium, false, true, true);
            View.AddSubview(lblPin);
            View.AddConstraints(ControlHelper.GetConstraints(lblPin, new List<ControlHelper.ConstraintOption>
            {
                new ControlHelper.ConstraintOption{ Constraint= ControlHelper.Constraint.TopBottom, SecondView=lblTitle, Value=100 },
                new ControlHelper.ConstraintOption{ Constraint= ControlHelper.Constraint.MiddleH, SecondView=View, Value=0 },
                new ControlHelper.ConstraintOption{ Constraint= ControlHelper.Constraint.Left, SecondView=View, Value=ControlHelper.DefaultMarginH },
                new ControlHelper.ConstraintOption{ Constraint= ControlHelper.Constraint.Right, SecondView=View, Value=ControlHelper.DefaultMarginH }
            }));
            // The key-down callback does the same as the unlock button. Pin is assigned first, so
            // LoginCommand sees the text that was just typed.
            _txtPin = ControlHelper.GetAKeyDownSecureTextField(() =>
            {
                _viewModel.Pin = _txtPin.StringValue;
                _viewModel.LoginCommand.Execute(null);
            });
            View.AddSubview(_txtPin);
            View.AddConstraints(ControlHelper.GetConstraints(_txtPin, new List<ControlHelper.ConstraintOption>
            {
                new ControlHelper.ConstraintOption{ Constraint= ControlHelper.Constraint.TopBottom, SecondView=lblPin, Value=20 },
                new ControlHelper.ConstraintOption{ Constraint= ControlHelper.Constraint.MiddleH, SecondView=View, Value=0 },
                new ControlHelper.ConstraintOption{ Constraint= ControlHelper.Constraint.Left, SecondView=View, Value=ControlHelper.DefaultMarginH },
                new ControlHelper.ConstraintOption{ Constraint= ControlHelper.Constraint.Right, SecondView=View, Value=ControlHelper.DefaultMarginH }
            }));
            // The unlock button's height is fixed at DefaultButtonHeight, and it stretches between
            // the horizontal margins instead of being centred.
            var btnLogin = ControlHelper.GetAButton(TextProvider.GetValue("unlock"));
            btnLogin.Activated += (s, e) =>
            {
                _viewModel.Pin = _txtPin.StringValue;
                // Execute is called without waiting. The border toggle runs right after the
                // command starts, and the button ends up with Bordered set to false.
                _viewModel.LoginCommand.Execute(null);
                ((NSButton)s).Bordered = true;
                ((NSButton)s).Bordered = false;
            };
            View.AddSubview(btnLogin);
            View.AddConstraints(ControlHelper.GetConstraints(btnLogin, new List<ControlHelper.ConstraintOption>
            {
                new ControlHelper.ConstraintOption{ Constraint= ControlHelper.Constraint.TopBottom, SecondView=_txtPin, Value=10 },
                new ControlHelper.ConstraintOption{ Constraint= ControlHelper.Constraint.Left, SecondView=View, Value=ControlHelper.DefaultMarginH },
                new ControlHelper.ConstraintOption{ Constraint= ControlHelper.Constraint.Right, SecondView=View, Value=ControlHelper.DefaultMarginH },
                new ControlHelper.ConstraintOption{ Constraint= ControlHelper.Constraint.Height, Value=ControlHelper.DefaultButtonHeight }
            }));
            // The reset button runs ResetPINCommand, sits 10 points below the unlock button and
            // uses the same size rules.
            var btnResetPIN = ControlHelper.GetAButton(TextProvider.GetValue("reset_app"), true);
            btnResetPIN.Activated += (s, e) =>
            {
                _viewModel.ResetPINCommand.Execute(null);
                ((NSButton)s).Bordered = true;
                ((NSButton)s).Bordered = false;
            };
            View.AddSubview(btnResetPIN);
            View.AddConstraints(ControlHelper.GetConstraints(btnResetPIN, new List<ControlHelper.ConstraintOption>
            {
                new ControlHelper.ConstraintOption{ Constraint= ControlHelper.Constraint.TopBottom, SecondView=btnLogin, Value=10 },
                new ControlHelper.ConstraintOption{ Constraint= ControlHelper.Constraint.Left, SecondView=View, Value=ControlHelper.DefaultMarginH },
                new ControlHelper.ConstraintOption{ Constraint= ControlHelper.Constraint.Right, SecondView=View, Value=ControlHelper.DefaultMarginH },
                new ControlHelper.ConstraintOption{ Constraint= ControlHelper.Constraint.Height, Value=ControlHelper.DefaultButtonHeight }
            }));
            // The error label starts empty and takes the error colour. It only shows text once
            // ErrorMessage changes after this point.
            _errorMessage = ControlHelper.GetALabel(string.Empty, ControlHelper.LabelMedium, false, true, true, true);
                _errorMessage.TextColor = ControlHelper.GetErrorColor();
            View.AddSubview(_errorMessage);
            View.AddConstraints(ControlHelper.GetConstraints(_errorMessage, new List<ControlHelper.ConstraintOption>
            {
                new ControlHelper.ConstraintOption{ Constraint= ControlHelper.Constraint.TopBottom, SecondView=btnResetPIN, Value=40 },
                new ControlHelper.ConstraintOption{ Constraint= ControlHelper.Constraint.MiddleH, SecondView=View, Value=0 },
                new ControlHelper.ConstraintOption{ Constraint= ControlHelper.Constraint.Left, SecondView=View, Value=ControlHelper.DefaultMarginH },
                new ControlHelper.ConstraintOption{ Constraint= ControlHelper.Constraint.Right, SecondView=View, Value=ControlHelper.DefaultMarginH }
            }));
            // The spinner is created without being started, and its visibility stays at whatever
            // GetAProgressSpinner returns. It follows the view model only from the next IsBusy
            // change.
            _busyIndicator = ControlHelper.GetAProgressSpinner();
            View.AddSubview(_busyIndicator);
            View.AddConstraints(ControlHelper.GetConstraints(_busyIndicator, new List<ControlHelper.ConstraintOption>
            {
                new ControlHelper.ConstraintOption{ Constraint= ControlHelper.Constraint.TopBottom, SecondView=_errorMessage, Value=10 },
                new ControlHelper.ConstraintOption{ Constraint= ControlHelper.Constraint.MiddleH, SecondView=View, Value=0 },
                new ControlHelper.ConstraintOption{ Constraint= ControlHelper.Constraint.Width, Value=ControlHelper.DefaultBusySize },
                new ControlHelper.ConstraintOption{ Constraint= ControlHelper.Constraint.Height, Value=ControlHelper.DefaultBusySize }
            }));
            // The brand image is the one control anchored to the bottom rather than to the chain.
            // The Bottom value of -20 places it at a fixed 112 by 40 size, 20 points from the
            // bottom.
            var imgRalmefenLogo = ControlHelper.GetAnImage(112, 40, "ralmefenlogo_black", false);
            View.AddSubview(imgRalmefenLogo);
            View.AddConstraints(ControlHelper.GetConstraints(imgRalmefenLogo, new List<ControlHelper.ConstraintOption>
            {
                new ControlHelper.ConstraintOption{ Constraint= ControlHelper.Constraint.Bottom, SecondView = View, Value = -20},
                new ControlHelper.ConstraintOption{ Constraint= ControlHelper.Constraint.MiddleH, SecondView=View, Value=0 },
                new ControlHelper.ConstraintOption{ Constraint= ControlHelper.Constraint.Width, Value=112 },
                new ControlHelper.ConstraintOption{ Constraint= ControlHelper.Constraint.Height, Value=40 }
            }));
        }
        #endregion Methods

        #region Outlets
        /// <summary>
        /// These outlets are connected by the nib loader by name. PinView builds its own controls
        /// and does not assign to them.
        /// </summary>
        [Outlet]
        NSButton BtnLogin { get; set; }

        [Outlet]
        NSButton BtnResetPIN { get; set; }

        [Outlet]
        NSProgressIndicator BusyIndicator { get; set; }

        [Outlet]
        NSImageView ImgLogo { get; set; }

        [Outlet]
        NSTextField LblErrorMessage { get; set; }

        [Outlet]
        NSTextField LblPin { get; set; }

        [Outlet]
        NSTextField LblTitle { get; set; }

        [Outlet]
        NSSecureTextField TxtSecPin { get; set; }

        /// <summary>
        /// Each non-null outlet is disposed and then set to null, so a second call finds nothing
        /// left to release.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (BtnLogin != null)
            {
                BtnLogin.Dispose();
                BtnLogin = null;
            }

            if (BusyIndicator != null)
            {
                BusyIndicator.Dispose();
                BusyIndicator = null;
            }

            if (ImgLogo != null)
            {
                ImgLogo.Dispose();
                ImgLogo = null;
            }

            if (LblErrorMessage != null)
            {
                LblErrorMessage.Dispose();
                LblErrorMessage = null;
            }

            if (LblPin != null)
            {
                LblPin.Dispose();
                LblPin = null;
            }

            if (LblTitle != null)
            {
                LblTitle.Dispose();
                LblTitle = null;
            }

            if (TxtSecPin != null)
            {
                TxtSecPin.Dispose();
                TxtSecPin = null;
            }

            if (BtnResetPIN != null)
            {
                BtnResetPIN.Dispose();
                BtnResetPIN = null;
            }
        }
        #endregion Outlets
    }
}
