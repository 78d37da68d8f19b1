/*
 * Runs the online-account screens of the macOS app inside one view: a welcome page, a sign-in
 * form, a sign-up form and a code-verification form, all built in code. The view model resolved in
 * the constructor holds the state. Buttons and Enter-key fields copy text into its properties and
 * run PerformActionCommand with an action string such as "signin" or "verify". When one of the
 * view model's *Visible flags turns true, the controller removes every subview and builds the
 * matching page. ErrorMessage, InfoMessage and IsBusy changes go to whichever label and spinner
 * the current page stored in fields, and are skipped while a field is null.
 */
using AppKit;
using Foundation;
using Ralmefen.SafeId.Authenticator.Mc.Helpers;
using Ralmefen.SafeId.Authenticator.Mc.Services;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Ralmefen.SafeId.Authenticator.Mc
{
    /// <summary>
    /// Registers the class with the Objective-C runtime under this name, so native code can create
    /// it by name. The nint-handle constructor below is the one the runtime uses to wrap such a
    /// native instance.
    /// </summary>
    [Register("RegisterOnlineAccountViewController")]
    public class RegisterOnlineAccountViewController : NSViewController
    {
        //Fields
        private RegisterOnlineAccountViewModel _viewModel;
        /// <summary>
        /// Kept as the concrete macOS type, not the interface, because the constructor casts the
        /// resolved service. The menu and title calls in ViewDidLoad go through it.
        /// </summary>
        private PlatformService _platformService;

        /// <summary>
        /// Error label of the page currently shown. The sign-in, sign-up and verify pages replace
        /// it. InitialView sets it to null because the welcome page has none, and
        /// ViewModelPropertyChanged checks for that null.
        /// </summary>
        private NSTextField _errorMessage;
        /// <summary>
        /// Spinner of the page currently shown, with the same lifecycle as _errorMessage: recreated
        /// by each form page and set to null on the welcome page.
        /// </summary>
        private NSProgressIndicator _busyIndicator;
        /// <summary>
        /// Info label written by InfoMessage changes. Only the sign-up and verify pages assign it.
        /// The sign-in page uses its own local help label instead.
        /// </summary>
        private NSTextField _infoMessage;

        /// <summary>
        /// Code field of the verify page. It is read both by its own Enter callback and by the
        /// Verify button handler.
        /// </summary>
        private NSTextField _txtVerify;

        /// <summary>
        /// Second identity field of the sign-up page. Enter in this field submits both sign-up
        /// fields.
        /// </summary>
        private NSTextField _txtConfirmEmail;
        /// <summary>
        /// First identity field of the sign-up page. Its NextKeyView points to _txtConfirmEmail.
        /// </summary>
        private NSTextField _txtEmail;

        /// <summary>
        /// Single identity field of the sign-in page. It is separate from _txtEmail, so the sign-up
        /// and sign-in pages never share a control.
        /// </summary>
        private NSTextField _txtSignInEmail;


        //Constructor
        public RegisterOnlineAccountViewController(nint handle)
            : base(handle)
        {
            // Resolved through the shared BaseAppNavigation container as the interface and then
            // cast. The cast throws at construction if the registered IPlatformService is not this
            // PlatformService type.
            _platformService = (PlatformService)BaseAppNavigation.Resolve<Base.Interfaces.IPlatformService>();

            // Except for the welcome page built on load, every page switch in this class comes
            // from this view model's flags, never from a button handler building a page directly.
            _viewModel = BaseAppNavigation.Resolve<RegisterOnlineAccountViewModel>();

            // Subscribed in the constructor, before the view loads. Property changes raised from
            // then on reach ViewModelPropertyChanged, which builds pages through View.
            _viewModel.PropertyChanged += ViewModelPropertyChanged;
        }

        /// <summary>
        /// Runs once the view exists. It tells the platform service to change the menu, builds the
        /// welcome page, then sets the window title. The order means the title is set only after
        /// the first page is in place.
        /// </summary>
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // Passes false with an empty list to the platform service's menu control. Which items
            // that affects is decided inside PlatformService, not here.
            _platformService.ControlMenuItem(false, new List<string>());

            // The welcome page is always the first page built, whatever the view model's
            // visibility flags hold at load time.
            InitialView();

            // Invoke is called directly on the delegate, so ChangeTitleCallback must be assigned
            // before this view loads. A null callback throws NullReferenceException here.
            _platformService.ChangeTitleCallback.Invoke(TextProvider.GetValue("app_name"));
        }

        /// <summary>
        /// Maps view-model property names to view updates. The names are compared as plain strings,
        /// so renaming a property in the view model silently stops it from matching here. The
        /// visibility cases act only when a flag becomes true. A flag turning false does nothing on
        /// its own, and the screen changes only when another flag turns true and its page replaces
        /// all subviews.
        /// </summary>
        void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ErrorMessage":
                    // The null check covers the welcome page. InitialView sets this field to null,
                    // so an error raised while the welcome page shows is not displayed. A null
                    // ErrorMessage is shown as empty text.
                    if (_errorMessage != null)
                        this._errorMessage.StringValue = this._viewModel.ErrorMessage ?? string.Empty;
                    break;

                case "InfoMessage":
                    // Skipped until a sign-up or verify page has assigned _infoMessage. A null
                    // InfoMessage is written as an empty string because StringValue is set
                    // directly.
                    if (_infoMessage != null)
                        this._infoMessage.StringValue = this._viewModel.InfoMessage ?? string.Empty;
                    break;

                case "CloudWelcomeVisible":
                    // Rebuilds the welcome page from scratch each time the flag turns true.
                    // Whatever form was showing, and any text typed into it, is discarded.
                    if (_viewModel.CloudWelcomeVisible)
                        this.InitialView();
                    break;

                case "SignInVisible":
                    // Builds the sign-in page with a new identity field. Text typed into an
                    // earlier instance of the page does not carry over.
                    if (_viewModel.SignInVisible)
                        this.SignInView();
                    break;

                case "SignUpVisible":
                    // Builds the sign-up page. Both identity fields are new controls, so the user
                    // re-enters values after a page switch.
                    if (_viewModel.SignUpVisible)
                        this.SignUpView();
                    break;

                case "VerifyVisible":
                    // Builds the verify page. Its info label starts from the view model's current
                    // InfoMessage, so a message set just before this flag is still shown.
                    if (_viewModel.VerifyVisible)
                        this.VerifyView();
                    break;

                case "IsBusy":
                    // The welcome page has no spinner and the field is null there, so IsBusy
                    // changes while that page shows have no visible effect.
                    if (_busyIndicator != null)
                    {
                        // Visibility follows IsBusy in both directions. True shows the spinner and
                        // false hides it.
                        _busyIndicator.Hidden = !_viewModel.IsBusy;

                        if (_viewModel.IsBusy)
                        {
                            // Animation is started only on the change to busy. The null sender is
                            // accepted by NSProgressIndicator's StartAnimation.
                            _busyIndicator.StartAnimation(null);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds the code-verification page: logo, heading, info text, a code field that submits
        /// on Enter, Verify, Resend and Back buttons, then the error label and spinner. Each
        /// control is anchored to the one before it, so inserting a control means retargeting the
        /// TopBottom option of the control that follows. From the top, the logo sits 25 from View's
        /// top, the heading 10 below it, the info text 100 below, and the code field 20 below that.
        /// The three buttons follow 10 apart, the error label 40 below Back, and the spinner 10
        /// below the error label.
        /// </summary>
        private void VerifyView()
        {
            // Removes every child before building. Subviews is read again on each pass, so index 0
            // is always the next remaining child, and the loop ends when the array is empty.
            // AppKit drops constraints that refer to a removed view, so the constraints added
            // below do not pile up on the old ones.
            while (View.Subviews.Length > 0)
            {
                View.Subviews[0].RemoveFromSuperview();
            }

            //Logo
            var logo = ControlHelper.GetAnImage(ControlHelper.DefaultLogoSize, ControlHelper.DefaultLogoSize, "ic_safeid_black", false);
            // Each control is added to View before its constraints are installed. Constraints
            // between a control and View need both to be in the same view hierarchy.
            View.AddSubview(logo);
            // Top with value 25 anchors the logo to View's top edge. The Width and Height options
            // have no second view and fix the logo as a DefaultLogoSize square.
            View.AddConstraints(ControlHelper.GetConstraints(logo,
                new List<ControlHelper.ConstraintOption>() {
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Top, SecondView = View, Value = 25 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.MiddleH, SecondView = View, Value = 0 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Width, Value = ControlHelper.DefaultLogoSize },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Height, Value = ControlHelper.DefaultLogoSize }

                }));

            //Heading Label
            var lblHeader = ControlHelper.GetALabel(TextProvider.GetValue("verify_identity"), ControlHelper.LabelLarge, true);
            View.AddSubview(lblHeader);
            // Centered 10 below the logo and held DefaultMarginH from View's left and right edges.
            // The same four options are used for the heading on every page.
            View.AddConstraints(ControlHelper.GetConstraints(lblHeader,
                new List<ControlHelper.ConstraintOption>() {
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.TopBottom, SecondView = logo, Value = 10 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.MiddleH, SecondView = View, Value = 0 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Left, SecondView = View, Value = ControlHelper.DefaultMarginH },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Right, SecondView = View, Value = ControlHelper.DefaultMarginH }

                }));

            //Info
            _infoMessage = ControlHelper.GetALabel(this._viewModel.InfoMessage ?? string.Empty, ControlHelper.LabelMedium, false);
            // Stored in the field so ViewModelPropertyChanged can update it later. It starts with
            // whatever InfoMessage already holds, and null is shown as empty.
            View.AddSubview(_infoMessage);
            // The 100 gap under the heading is the largest in the stack. The welcome and sign-in
            // pages use the same gap.
            View.AddConstraints(ControlHelper.GetConstraints(_infoMessage,
                new List<ControlHelper.ConstraintOption>() {
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.TopBottom, SecondView = lblHeader, Value = 100 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.MiddleH, SecondView = View, Value = 0 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Left, SecondView = View, Value = ControlHelper.DefaultMarginH },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Right, SecondView = View, Value = ControlHelper.DefaultMarginH }

                }));

            //Verification code field
            this._txtVerify = ControlHelper.GetAKeyDownTextField(() =>
            {
                // Runs from the field's key-down callback. The text is trimmed, and the
                // null-conditional chain sends null instead of throwing when the field or its
                // value is null.
                _viewModel.LoginCode =  _txtVerify?.StringValue?.Trim();
                // The "verify" string is the contract with the view model's command. A typo here
                // compiles and simply does nothing the command recognises.
                _viewModel.PerformActionCommand.Execute("verify");
            }, TextProvider.GetValue("enter_verification_code"));
            View.AddSubview(_txtVerify);
            View.AddConstraints(ControlHelper.GetConstraints(_txtVerify,
                new List<ControlHelper.ConstraintOption>() {
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.TopBottom, SecondView = _infoMessage, Value = 20 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.MiddleH, SecondView = View, Value = 0 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Left, SecondView = View, Value = ControlHelper.DefaultMarginH },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Right, SecondView = View, Value = ControlHelper.DefaultMarginH }

                }));

            //Verification button
            var btnVerify = ControlHelper.GetAButton(TextProvider.GetValue("verify"));
            // The button path for the same action. Unlike the Enter path it copies StringValue
            // without Trim. For example, " 123456 " reaches LoginCode with its spaces from here,
            // but as "123456" from Enter.
            btnVerify.Activated += (object s, EventArgs e) =>
            {
                _viewModel.LoginCode = _txtVerify.StringValue;
                _viewModel.PerformActionCommand.Execute("verify");


                // The cast assumes the sender is the NSButton this handler was attached to.
                // Setting Bordered to true and then false leaves the button borderless after every
                // click. The same pair ends every button handler in this class.
                var clickedButton = s as NSButton;
                clickedButton.Bordered = true;
                clickedButton.Bordered = false;
            };
            View.AddSubview(btnVerify);
            // Height fixes the button at DefaultButtonHeight. The code field above has no Height
            // option, so its height is left to the control.
            View.AddConstraints(ControlHelper.GetConstraints(btnVerify,
                new List<ControlHelper.ConstraintOption>() {
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.TopBottom, SecondView = _txtVerify, Value = 10 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.MiddleH, SecondView = View, Value = 0 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Left, SecondView = View, Value = ControlHelper.DefaultMarginH },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Right, SecondView = View, Value = ControlHelper.DefaultMarginH },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Height, Value = ControlHelper.DefaultButtonHeight }

                }));


            //Resend Button
            var btnResendCode = ControlHelper.GetAButton(TextProvider.GetValue("send_verification_code"));
            btnResendCode.Activated += (object s, EventArgs e) =>
            {
                // Only the action string is sent, and no field is copied first. Whatever the
                // command does works from state already held by the view model.
                _viewModel.PerformActionCommand.Execute("send_verification_again");
                var clickedButton = s as NSButton;
                clickedButton.Bordered = true;
                clickedButton.Bordered = false;
            };
            View.AddSubview(btnResendCode);
            View.AddConstraints(ControlHelper.GetConstraints(btnResendCode,
                new List<ControlHelper.ConstraintOption>() {
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.TopBottom, SecondView = btnVerify, Value = 10 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.MiddleH, SecondView = View, Value = 0 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Left, SecondView = View, Value = ControlHelper.DefaultMarginH },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Right, SecondView = View, Value = ControlHelper.DefaultMarginH },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Height, Value = ControlHelper.DefaultButtonHeight }

                }));

            //Back Button
            var btnBack = ControlHelper.GetAButton(TextProvider.GetValue("back"), true);
            btnBack.Activated += (object s, EventArgs e) =>
            {
                // On this page Back sends "back", while the sign-in and sign-up pages send
                // "show_welcome". Which page appears next depends on how the view model handles
                // each string.
                _viewModel.PerformActionCommand.Execute("back");
                var clickedButton = s as NSButton;
                clickedButton.Bordered = true;
                clickedButton.Bordered = false;
            };
            View.AddSubview(btnBack);
            View.AddConstraints(ControlHelper.GetConstraints(btnBack,
                new List<ControlHelper.ConstraintOption>() {
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.TopBottom, SecondView = btnResendCode, Value = 10 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.MiddleH, SecondView = View, Value = 0 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Left, SecondView = View, Value = ControlHelper.DefaultMarginH },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Right, SecondView = View, Value = ControlHelper.DefaultMarginH },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Height, Value = ControlHelper.DefaultButtonHeight }

                }));

            //Error message
            _errorMessage = ControlHelper.GetALabel(string.Empty, ControlHelper.LabelMedium, false);
            // Starts empty, not from the view model's ErrorMessage. An error set before this page
            // was built stays hidden until ErrorMessage changes again and the handler writes it.
            _errorMessage.TextColor = ControlHelper.GetErrorColor();
            View.AddSubview(_errorMessage);
            // The 40 gap below Back sets the error text apart from the buttons. All three form
            // pages use the same value.
            View.AddConstraints(ControlHelper.GetConstraints(_errorMessage,
                new List<ControlHelper.ConstraintOption>() {
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.TopBottom, SecondView = btnBack, Value = 40 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.MiddleH, SecondView = View, Value = 0 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Left, SecondView = View, Value = ControlHelper.DefaultMarginH },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Right, SecondView = View, Value = ControlHelper.DefaultMarginH }

                }));

            //Busy indicator
            this._busyIndicator = ControlHelper.GetAProgressSpinner();
            // Replaces the previous page's spinner reference. Its shown or hidden state at
            // creation comes from GetAProgressSpinner, not from IsBusy, until IsBusy next changes.
            View.AddSubview(_busyIndicator);
            // A DefaultBusySize square centered 10 below the error label, the last control in the
            // stack.
            View.AddConstraints(ControlHelper.GetConstraints(_busyIndicator,
                 new List<ControlHelper.ConstraintOption>() {
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.TopBottom, SecondView = _errorMessage, Value = 10 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.MiddleH, SecondView = View, Value = 0 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Width, Value = ControlHelper.DefaultBusySize },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Height, Value = ControlHelper.DefaultBusySize }

                 }));
        }

        /// <summary>
        /// Builds the sign-up page with two identity fields. Tab moves from the first to the
        /// second, and Enter in the second, or the Set up button, submits both values as Identity
        /// and ConfirmIdentity. From the top, the logo sits 25 from View's top, the heading 10
        /// below it, the info text 100 below, the first field 20 below and the confirm field 10
        /// below that. The Set up and Back buttons follow 10 apart, the error label 40 below Back,
        /// and the spinner 10 below the error label.
        /// </summary>
        private void SignUpView()
        {
            // The same full clear as the other pages. The fields created below replace the
            // previous _txtEmail and _txtConfirmEmail references.
            while (View.Subviews.Length > 0)
            {
                View.Subviews[0].RemoveFromSuperview();
            }

            //Logo
            var logo = ControlHelper.GetAnImage(ControlHelper.DefaultLogoSize, ControlHelper.DefaultLogoSize, "ic_safeid_black", false);
            View.AddSubview(logo);
            View.AddConstraints(ControlHelper.GetConstraints(logo,
                new List<ControlHelper.ConstraintOption>() {
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Top, SecondView = View, Value = 25 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.MiddleH, SecondView = View, Value = 0 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Width, Value = ControlHelper.DefaultLogoSize },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Height, Value = ControlHelper.DefaultLogoSize }

                }));

            //Heading Label
            var lblHeading = ControlHelper.GetALabel(TextProvider.GetValue("setup_account"), ControlHelper.LabelLarge, true);
            View.AddSubview(lblHeading);
            View.AddConstraints(ControlHelper.GetConstraints(lblHeading,
                new List<ControlHelper.ConstraintOption>() {
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.TopBottom, SecondView = logo, Value = 10 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.MiddleH, SecondView = View, Value = 0 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Left, SecondView = View, Value = ControlHelper.DefaultMarginH },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Right, SecondView = View, Value = ControlHelper.DefaultMarginH }

                }));

            //Info
            _infoMessage = ControlHelper.GetALabel(this._viewModel.InfoMessage ?? string.Empty, ControlHelper.LabelMedium, false);
            // As on the verify page, this label shows the view model's current InfoMessage and is
            // stored for later updates.
            View.AddSubview(_infoMessage);
            View.AddConstraints(ControlHelper.GetConstraints(_infoMessage,
                new List<ControlHelper.ConstraintOption>() {
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.TopBottom, SecondView = lblHeading, Value = 100 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.MiddleH, SecondView = View, Value = 0 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Left, SecondView = View, Value = ControlHelper.DefaultMarginH },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Right, SecondView = View, Value = ControlHelper.DefaultMarginH }

                }));

            //Email address field
            this._txtEmail = ControlHelper.GetATextField(TextProvider.GetValue("enter_login_identity"));
            // Created without a submit callback, unlike the confirm field. Submission is wired
            // only to the confirm field and the button.
            View.AddSubview(_txtEmail);
            View.AddConstraints(ControlHelper.GetConstraints(_txtEmail,
                new List<ControlHelper.ConstraintOption>() {
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.TopBottom, SecondView = _infoMessage, Value = 20 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.MiddleH, SecondView = View, Value = 0 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Left, SecondView = View, Value = ControlHelper.DefaultMarginH },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Right, SecondView = View, Value = ControlHelper.DefaultMarginH }

                }));

            //Confirm email
            this._txtConfirmEmail = ControlHelper.GetAKeyDownTextField(() =>
            {
                // Both fields are read when Enter fires in the confirm field, so the first field's
                // current text is used even though its own Enter does nothing here. Each value is
                // trimmed, or null when the field or its value is null.
                _viewModel.Identity = _txtEmail?.StringValue?.Trim();
                // No comparison between the two values happens in this controller. Any match check
                // is left to the view model's "signup" action.
                _viewModel.ConfirmIdentity = _txtConfirmEmail?.StringValue?.Trim();
                _viewModel.PerformActionCommand.Execute("signup");
            }, TextProvider.GetValue("confirm_login_identity"));
            View.AddSubview(_txtConfirmEmail);
            View.AddConstraints(ControlHelper.GetConstraints(_txtConfirmEmail,
                new List<ControlHelper.ConstraintOption>() {
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.TopBottom, SecondView = _txtEmail, Value = 10 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.MiddleH, SecondView = View, Value = 0 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Left, SecondView = View, Value = ControlHelper.DefaultMarginH },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Right, SecondView = View, Value = ControlHelper.DefaultMarginH }

                }));

            // Tab in the first identity field moves focus to the confirm field.
            _txtEmail.NextKeyView = _txtConfirmEmail;

            // The button reuses the heading's setup_account text key.
            var btnSignUp = ControlHelper.GetAButton(TextProvider.GetValue("setup_account"));
            btnSignUp.Activated += (object s, EventArgs e) =>
            {
                _viewModel.Identity = _txtEmail.StringValue;
                _viewModel.ConfirmIdentity = _txtConfirmEmail.StringValue;
                _viewModel.PerformActionCommand.Execute("signup");

                var clickedButton = s as NSButton;
                clickedButton.Bordered = true;
                clickedButton.Bordered = false;
            };
            View.AddSubview(btnSignUp);
            View.AddConstraints(ControlHelper.GetConstraints(btnSignUp,
                new List<ControlHelper.ConstraintOption>() {
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.TopBottom, SecondView = _txtConfirmEmail, Value = 10 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.MiddleH, SecondView = View, Value = 0 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Left, SecondView = View, Value = ControlHelper.DefaultMarginH },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Right, SecondView = View, Value = ControlHelper.DefaultMarginH },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Height, Value = ControlHelper.DefaultButtonHeight }

                }));


            //Back Button
            var btnBack = ControlHelper.GetAButton(TextProvider.GetValue("back"), true);
            btnBack.Activated += (object s, EventArgs e) =>
            {
                // Sends show_welcome, the same action as Back on the sign-in page. The welcome
                // page is built only when the view model raises CloudWelcomeVisible as true.
                _viewModel.PerformActionCommand.Execute("show_welcome");

                var clickedButton = s as NSButton;
                clickedButton.Bordered = true;
                clickedButton.Bordered = false;
            };
            View.AddSubview(btnBack);
            View.AddConstraints(ControlHelper.GetConstraints(btnBack,
                new List<ControlHelper.ConstraintOption>() {
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.TopBottom, SecondView = btnSignUp, Value = 10 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.MiddleH, SecondView = View, Value = 0 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Left, SecondView = View, Value = ControlHelper.DefaultMarginH },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Right, SecondView = View, Value = ControlHelper.DefaultMarginH },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Height, Value = ControlHelper.DefaultButtonHeight }

                }));


            //Error message
            _errorMessage = ControlHelper.GetALabel(string.Empty, ControlHelper.LabelMedium, false);
            _errorMessage.TextColor = ControlHelper.GetErrorColor();
            View.AddSubview(_errorMessage);
            View.AddConstraints(ControlHelper.GetConstraints(_errorMessage,
                new List<ControlHelper.ConstraintOption>() {
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.TopBottom, SecondView = btnBack, Value = 40 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.MiddleH, SecondView = View, Value = 0 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Left, SecondView = View, Value = ControlHelper.DefaultMarginH },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Right, SecondView = View, Value = ControlHelper.DefaultMarginH }

                }));


            //Busy indicator
            this._busyIndicator = ControlHelper.GetAProgressSpinner();
            View.AddSubview(_busyIndicator);
            View.AddConstraints(ControlHelper.GetConstraints(_busyIndicator,
                 new List<ControlHelper.ConstraintOption>() {
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.TopBottom, SecondView = _errorMessage, Value = 10 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.MiddleH, SecondView = View, Value = 0 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Width, Value = ControlHelper.DefaultBusySize },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Height, Value = ControlHelper.DefaultBusySize }

                 }));
        }

        /// <summary>
        /// Builds the sign-in page. It shows a fixed localized help text rather than the view
        /// model's InfoMessage, one identity field that submits on Enter, Sign in and Back buttons,
        /// then the error label and spinner. The spacing matches the other pages: logo 25 from the
        /// top, heading 10 below, help text 100 below, and field 20 below. The buttons follow 10
        /// apart, the error label 40 below Back, and the spinner 10 below the error label.
        /// </summary>
        private void SignInView()
        {
            while (View.Subviews.Length > 0)
            {
                View.Subviews[0].RemoveFromSuperview();
            }

            //Logo
            var logo = ControlHelper.GetAnImage(ControlHelper.DefaultLogoSize, ControlHelper.DefaultLogoSize, "ic_safeid_black", false);
            View.AddSubview(logo);
            View.AddConstraints(ControlHelper.GetConstraints(logo,
                new List<ControlHelper.ConstraintOption>() {
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Top, SecondView = View, Value = 25 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.MiddleH, SecondView = View, Value = 0 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Width, Value = ControlHelper.DefaultLogoSize },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Height, Value = ControlHelper.DefaultLogoSize }

                }));

            //Heading label
            var lblHeading = ControlHelper.GetALabel(TextProvider.GetValue("sign_in"), ControlHelper.LabelLarge, true);
            View.AddSubview(lblHeading);
            View.AddConstraints(ControlHelper.GetConstraints(lblHeading,
                new List<ControlHelper.ConstraintOption>() {
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.TopBottom, SecondView = logo, Value = 10 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.MiddleH, SecondView = View, Value = 0 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Left, SecondView = View, Value = ControlHelper.DefaultMarginH },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Right, SecondView = View, Value = ControlHelper.DefaultMarginH }

                }));

            //Info Label
            var lblInfo = ControlHelper.GetALabel(TextProvider.GetValue("signin_identity_help_msg"), ControlHelper.LabelMedium, false);
            // A local label, not _infoMessage, so InfoMessage changes raised while this page shows
            // do not appear on it.
            View.AddSubview(lblInfo);
            View.AddConstraints(ControlHelper.GetConstraints(lblInfo,
                new List<ControlHelper.ConstraintOption>() {
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.TopBottom, SecondView = lblHeading, Value = 100 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.MiddleH, SecondView = View, Value = 0 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Left, SecondView = View, Value = ControlHelper.DefaultMarginH },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Right, SecondView = View, Value = ControlHelper.DefaultMarginH }

                }));

            //Email address field
            this._txtSignInEmail = ControlHelper.GetAKeyDownTextField(() =>
            {
                // Trimmed when Enter is pressed. The Sign in button below copies the same field
                // untrimmed.
                _viewModel.Identity = _txtSignInEmail?.StringValue?.Trim();
                _viewModel.PerformActionCommand.Execute("signin");
            }, TextProvider.GetValue("enter_login_identity"));
            View.AddSubview(_txtSignInEmail);
            View.AddConstraints(ControlHelper.GetConstraints(_txtSignInEmail,
                new List<ControlHelper.ConstraintOption>() {
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.TopBottom, SecondView = lblInfo, Value = 20 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.MiddleH, SecondView = View, Value = 0 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Left, SecondView = View, Value = ControlHelper.DefaultMarginH },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Right, SecondView = View, Value = ControlHelper.DefaultMarginH }

                }));


            // The button and the heading share the sign_in text key.
            var btnLogin = ControlHelper.GetAButton(TextProvider.GetValue("sign_in"));
            btnLogin.Activated += (object s, EventArgs e) =>
            {
                // Only Identity is set. ConfirmIdentity in the view model keeps whatever value it
                // last had, for example from an earlier sign-up attempt.
                _viewModel.Identity = _txtSignInEmail.StringValue;

                // The "signin" action string must match what the view model's command handles, and
                // it is used by both the Enter path and this button.
                _viewModel.PerformActionCommand.Execute("signin");

                var clickedButton = s as NSButton;
                clickedButton.Bordered = true;
                clickedButton.Bordered = false;
            };
            View.AddSubview(btnLogin);
            View.AddConstraints(ControlHelper.GetConstraints(btnLogin,
                new List<ControlHelper.ConstraintOption>() {
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.TopBottom, SecondView = _txtSignInEmail, Value = 10 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.MiddleH, SecondView = View, Value = 0 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Left, SecondView = View, Value = ControlHelper.DefaultMarginH },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Right, SecondView = View, Value = ControlHelper.DefaultMarginH },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Height, Value = ControlHelper.DefaultButtonHeight }

                }));


            //Back Button
            var btnBack = ControlHelper.GetAButton(TextProvider.GetValue("back"), true);
            btnBack.Activated += (object s, EventArgs e) =>
            {
                _viewModel.PerformActionCommand.Execute("show_welcome");

                var clickedButton = s as NSButton;
                clickedButton.Bordered = true;
                clickedButton.Bordered = false;
            };
            View.AddSubview(btnBack);
            View.AddConstraints(ControlHelper.GetConstraints(btnBack,
                new List<ControlHelper.ConstraintOption>() {
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.TopBottom, SecondView = btnLogin, Value = 10 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.MiddleH, SecondView = View, Value = 0 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Left, SecondView = View, Value = ControlHelper.DefaultMarginH },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Right, SecondView = View, Value = ControlHelper.DefaultMarginH },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Height, Value = ControlHelper.DefaultButtonHeight }

                }));

            //Error message
            _errorMessage = ControlHelper.GetALabel(string.Empty, ControlHelper.LabelMedium, false);
            _errorMessage.TextColor = ControlHelper.GetErrorColor();
            View.AddSubview(_errorMessage);
            View.AddConstraints(ControlHelper.GetConstraints(_errorMessage,
                new List<ControlHelper.ConstraintOption>() {
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.TopBottom, SecondView = btnBack, Value = 40 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.MiddleH, SecondView = View, Value = 0 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Left, SecondView = View, Value = ControlHelper.DefaultMarginH },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Right, SecondView = View, Value = ControlHelper.DefaultMarginH }

                }));



            //Busy indicator
            this._busyIndicator = ControlHelper.GetAProgressSpinner();
            View.AddSubview(_busyIndicator);
            View.AddConstraints(ControlHelper.GetConstraints(_busyIndicator,
                 new List<ControlHelper.ConstraintOption>() {
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.TopBottom, SecondView = _errorMessage, Value = 10 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.MiddleH, SecondView = View, Value = 0 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Width, Value = ControlHelper.DefaultBusySize },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Height, Value = ControlHelper.DefaultBusySize }

                 }));
        }

        /// <summary>
        /// Builds the welcome page: logo, heading, a left-aligned registration message and three
        /// buttons that send show_signin, show_signup and skip_registration. The page has no error
        /// label, info field or spinner. The handlers only send actions, and the form pages appear
        /// when the view model raises the matching flag.
        /// </summary>
        private void InitialView()
        {
            // Both fields are cleared before the subviews are removed. While this page shows, the
            // ErrorMessage and IsBusy branches of ViewModelPropertyChanged find null and skip.
            this._errorMessage = null;
            this._busyIndicator = null;

            // The same clear as the form pages. The constraints tied to the removed controls go
            // with them.
            while (View.Subviews.Length > 0)
            {
                View.Subviews[0].RemoveFromSuperview();
            }

            //Logo
            var logo = ControlHelper.GetAnImage(ControlHelper.DefaultLogoSize, ControlHelper.DefaultLogoSize, "ic_safeid_black", false);
            View.AddSubview(logo);
            View.AddConstraints(ControlHelper.GetConstraints(logo,
                new List<ControlHelper.ConstraintOption>() {
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Top, SecondView = View, Value = 25 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.MiddleH, SecondView = View, Value = 0 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Width, Value = ControlHelper.DefaultLogoSize },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Height, Value = ControlHelper.DefaultLogoSize }

                }));

            //Heading label
            var lblHeading = ControlHelper.GetALabel(TextProvider.GetValue("safeid_welcome"), ControlHelper.LabelLarge, true);
            View.AddSubview(lblHeading);
            View.AddConstraints(ControlHelper.GetConstraints(lblHeading,
                new List<ControlHelper.ConstraintOption>() {
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.TopBottom, SecondView = logo, Value = 10 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.MiddleH, SecondView = View, Value = 0 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Left, SecondView = View, Value = ControlHelper.DefaultMarginH },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Right, SecondView = View, Value = ControlHelper.DefaultMarginH }

                }));

            //Info label
            var lblInfo = ControlHelper.GetALabel(TextProvider.GetValue("online_reg_message"), ControlHelper.LabelMedium, false);
            // The only label in this class given an explicit alignment. The others keep whatever
            // GetALabel sets.
            lblInfo.Alignment = NSTextAlignment.Left;
            View.AddSubview(lblInfo);
            // The same 100 gap under the heading as on the form pages, followed by the first
            // button 20 below this text.
            View.AddConstraints(ControlHelper.GetConstraints(lblInfo,
                new List<ControlHelper.ConstraintOption>() {
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.TopBottom, SecondView = lblHeading, Value = 100 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.MiddleH, SecondView = View, Value = 0 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Left, SecondView = View, Value = ControlHelper.DefaultMarginH },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Right, SecondView = View, Value = ControlHelper.DefaultMarginH }

                }));

            //Button signin
            var button = ControlHelper.GetAButton(TextProvider.GetValue("signin_to_my_account"));
            button.Activated += (object s, EventArgs e) =>
            {
                // This handler does not build the sign-in page itself. The page appears only when
                // the view model raises SignInVisible as true.
                _viewModel.PerformActionCommand.Execute("show_signin");

                var clickedButton = s as NSButton;
                clickedButton.Bordered = true;
                clickedButton.Bordered = false;
            };
            View.AddSubview(button);
            // The first of three stacked buttons: sign in, set up, then skip. Each is
            // DefaultButtonHeight tall and sits 10 below the one above.
            View.AddConstraints(ControlHelper.GetConstraints(button,
                new List<ControlHelper.ConstraintOption>() {
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.TopBottom, SecondView = lblInfo, Value = 20 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.MiddleH, SecondView = View, Value = 0 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Left, SecondView = View, Value = ControlHelper.DefaultMarginH },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Right, SecondView = View, Value = ControlHelper.DefaultMarginH },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Height, Value = ControlHelper.DefaultButtonHeight }

                }));

            //Button signup
            var buttonSignUp = ControlHelper.GetAButton(TextProvider.GetValue("setup_my_account"));
            buttonSignUp.Activated += (object s, EventArgs e) =>
            {
                // Like the sign-in button, this only sends the action. The sign-up page is built
                // when SignUpVisible turns true.
                _viewModel.PerformActionCommand.Execute("show_signup");
                var clickedButton = s as NSButton;
                clickedButton.Bordered = true;
                clickedButton.Bordered = false;
            };
            View.AddSubview(buttonSignUp);
            View.AddConstraints(ControlHelper.GetConstraints(buttonSignUp,
                new List<ControlHelper.ConstraintOption>() {
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.TopBottom, SecondView = button, Value = 10 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.MiddleH, SecondView = View, Value = 0 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Left, SecondView = View, Value = ControlHelper.DefaultMarginH },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Right, SecondView = View, Value = ControlHelper.DefaultMarginH },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Height, Value = ControlHelper.DefaultButtonHeight }

                }));


            //Skip button
            var buttonSkip = ControlHelper.GetAButton(TextProvider.GetValue("skip_online_reg_title"), true);
            // Passes true as GetAButton's second argument, as the Back buttons do. The primary
            // action buttons omit it.
            buttonSkip.Activated += (object s, EventArgs e) =>
            {
                // No field is read here. The skip_registration action is handled entirely by the
                // view model's command.
                _viewModel.PerformActionCommand.Execute("skip_registration");

                var clickedButton = s as NSButton;
                clickedButton.Bordered = true;
                clickedButton.Bordered = false;
            };
            View.AddSubview(buttonSkip);
            View.AddConstraints(ControlHelper.GetConstraints(buttonSkip,
                new List<ControlHelper.ConstraintOption>() {
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.TopBottom, SecondView = buttonSignUp, Value = 10 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.MiddleH, SecondView = View, Value = 0 },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Left, SecondView = View, Value = ControlHelper.DefaultMarginH },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Right, SecondView = View, Value = ControlHelper.DefaultMarginH },
                    new ControlHelper.ConstraintOption(){Constraint =ControlHelper.Constraint.Height, Value = ControlHelper.DefaultButtonHeight }

                }));
        }

        /// <summary>
        /// Empty, and no outlets appear in this class. Every control it uses is created in code by
        /// the page-building methods.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
        }
    }
}
