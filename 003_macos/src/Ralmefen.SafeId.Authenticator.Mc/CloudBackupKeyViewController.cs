/*
 * Drives the screen that verifies or shows a cloud backup key, and rebuilds its whole layout in
 * code whenever the view model reports a new stage. The constructor gets the platform service and
 * a view model built from the platform service's last navigation object, then listens for the view
 * model's property changes. ViewDidLoad sets the menu and title, asks the view model to load its
 * data and creates the toast helper. After that, the PropertyChanged handler is the single path
 * from view model to screen. It either updates existing controls in place or clears the view and
 * rebuilds it as the verify form or the send-email form.
 */
namespace Ralmefen.SafeId.Authenticator.Mc
{
    using System;
    using System.Collections.Generic;
    using AppKit;
    using Base.ViewModels;
    using Base.Services;
    using Foundation;
    using Services;
    using Helpers;
    using Base.Interfaces;
    using Autofac;

    /// <summary>
    /// Cloud backup key view controller
    /// </summary>
    [Register(nameof(CloudBackupKeyViewController))]
    public class CloudBackupKeyViewController : NSViewController
    {
        /// <summary>
        /// Built in the constructor from the platform service's last navigation object. Every user
        /// action on this screen goes through its commands, and every screen update comes from its
        /// PropertyChanged events.
        /// </summary>
        private readonly CloudBackupKeyViewModel _viewModel;
        /// <summary>
        /// Kept as the concrete PlatformService type rather than the interface, because
        /// ChangeTitleCallback and LastNavigationObject are read from it.
        /// </summary>
        private readonly PlatformService _platformService;
        /// <summary>
        /// The label controls below stay null until VerifyVisibleView or SendEmailVisibleView
        /// builds them, so the property handler checks them for null before writing. Each rebuild
        /// replaces the reference with the new layout's control, so the field always points at the
        /// most recently built one.
        /// </summary>
        private NSTextField _errorMessage;
        private NSProgressIndicator _busyIndicator;
        private NSTextField _message;
        /// <summary>
        /// Assigned only by SendEmailVisibleView and set once from GeneratedBackupKey at build
        /// time. No property case refreshes it later.
        /// </summary>
        private NSTextField _generatedBackupKey;
        /// <summary>
        /// Created in ViewDidLoad. It is used by the ShowSnackBar case and by both layout methods,
        /// which first take down any toast that is showing.
        /// </summary>
        private Views.ToastMessage _toastMessage;
        /// <summary>
        /// Assigned only by VerifyVisibleView. Both the field's callback and the verify button read
        /// this field to get the key the user typed.
        /// </summary>
        private NSTextField _textBackupKey;
        /// <summary>
        /// Assigned only by SendEmailVisibleView and used nowhere else in this class.
        /// </summary>
        NSButton btnContinueToApp;

        public CloudBackupKeyViewController(IntPtr handle) : base(handle)
        {
            // The result is cast to PlatformService, so resolving an implementation of another
            // type throws InvalidCastException here, before the view model is created.
            _platformService = (PlatformService) BaseAppNavigation.Resolve<IPlatformService>();
            // Autofac's NamedParameter matches a constructor parameter by name, so the view
            // model's parameter called "options" receives whatever LastNavigationObject holds when
            // this controller is constructed.
            _viewModel = BaseAppNavigation.Resolve<CloudBackupKeyViewModel>(new NamedParameter("options", _platformService.LastNavigationObject));
            // Subscribed before ViewDidLoad runs. Any property the view model changes from now on
            // reaches ViewModelPropertyChanged, even before the view has any controls of its own.
            _viewModel.PropertyChanged += ViewModelPropertyChanged;
        }
        
        /// <inheritdoc />
        public override void ViewDidLoad()
        {
            base.ViewDidLoad ();
            _platformService.ControlMenuItem(false, new System.Collections.Generic.List<string>());
            // Uses Invoke on the delegate directly, so a null ChangeTitleCallback throws
            // NullReferenceException here.
            _platformService.ChangeTitleCallback.Invoke(Base.Services.TextProvider.GetValue("app_name"));
            // Nothing is drawn here directly. The screen appears only when LoadData leads the view
            // model to raise VerifyVisible or SendEmailVisible as true.
            _viewModel.LoadData(false);
            _toastMessage = new Views.ToastMessage();
        }        
        
      
        /// <summary>
        /// Maps each view model property name to a screen update. Cases that touch a control skip
        /// it while it is null, that is, before any layout has been built. A property name with no
        /// case is ignored.
        /// </summary>
        private void ViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // nameof on the member access yields just the member name, for example
                // "ErrorMessage", which is what the view model is expected to put in PropertyName.
                case nameof(_viewModel.ErrorMessage):
                    if (_errorMessage != null)
                    {
                        // A null message becomes an empty string, which clears the label instead
                        // of leaving the old text.
                        _errorMessage.StringValue = _viewModel.ErrorMessage ?? string.Empty;
                    }
                    break;

                case nameof(_viewModel.VerifyVisible):
                    // Only a change to true rebuilds the screen. A change to false does nothing,
                    // so whatever layout is on screen stays until the other flag turns true.
                    if (_viewModel.VerifyVisible)
                    {
                        VerifyVisibleView();
                    }

                    break;

                case nameof(_viewModel.SendEmailVisible):
                    // Same rule as VerifyVisible: only true switches to the send-email layout.
                    if (_viewModel.SendEmailVisible)
                    {
                        SendEmailVisibleView();
                    }

                    break;

                case nameof(_viewModel.Message):
                    if (_message != null)
                    {
                        _message.StringValue = _viewModel.Message ?? string.Empty;
                    }
                    break;

                case nameof(_viewModel.IsBusy):
                    if (_busyIndicator != null)
                    {
                        // Hidden is the inverse of IsBusy. For example, IsBusy true gives Hidden
                        // false and starts the animation, and IsBusy false hides the spinner and
                        // stops it.
                        _busyIndicator.Hidden = !_viewModel.IsBusy;
                        if (_viewModel.IsBusy)
                        {
                            _busyIndicator.StartAnimation(null);
                        }
                        else
                        {
                            _busyIndicator.StopAnimation(null);
                        }
                    }
                    break;
                
                case nameof(_viewModel.ShowSnackBar):

                    // ShowSnackBar's value is not read. Every change notification for it shows
                    // DialogMessage, even one that sets it to false.
                    _toastMessage.ShowMessageView(View, _viewModel.DialogMessage, true);
                    break;

            }
        }
        
        /// <summary>
        /// Verify view
        /// </summary>
        private void VerifyVisibleView()
        {
            // Removes any toast first, then empties the view. The loop re-reads Subviews on each
            // pass and always removes index 0, because each removal shrinks the array. Removing a
            // view in AppKit also drops the constraints that involve it, so the old layout leaves
            // nothing behind.
            _toastMessage.RemoveFromView();
            while(View.Subviews.Length > 0)
            {
                View.Subviews[0].RemoveFromSuperview();
            }
            
            // Controls are added top to bottom, and each one is tied to the one before it with a
            // TopBottom option. The gaps are: logo 25 from the view's top, title 10 below it,
            // message 100, input 20, verify 10, optional reset 10, cancel 10, error 40, and
            // spinner 10. All of them are centered and held within DefaultMarginH of both sides.
            var image = ControlHelper.GetAnImage(ControlHelper.DefaultLogoSize, ControlHelper.DefaultLogoSize, "ic_safeid_black", false);
            View.AddSubview(image);
            
                        View.AddConstraints(
                image.GetConstraints(new List<ControlHelper.ConstraintOption>
                {
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.Top, SecondView = View, Value = 25},
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.MiddleH, SecondView = View},                            
                    new ControlHelper.ConstraintOption {Constraint = ControlHelper.Constraint.Width, Value = ControlHelper.DefaultLogoSize},
                    new ControlHelper.ConstraintOption {Constraint = ControlHelper.Constraint.Height, Value = ControlHelper.DefaultLogoSize}
                }));

            var title = ControlHelper.GetALabel(TextProvider.GetValue("backup_key"), fontSize: ControlHelper.LabelLarge, textColor: true, centerAlign: true);
            View.AddSubview(title);
            
                        View.AddConstraints(
                title.GetConstraints(new List<ControlHelper.ConstraintOption>
                {
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.TopBottom, SecondView = image, Value = 10},
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.MiddleH, SecondView = View},                            
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.Left, SecondView = View, Value = ControlHelper.DefaultMarginH},                                
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.Right, SecondView = View, Value = ControlHelper.DefaultMarginH}
                }));

            // Starts from the view model's current Message, so text set before this rebuild is not
            // lost. Later changes arrive through the Message case.
            _message = ControlHelper.GetALabel(_viewModel.Message ?? string.Empty, fontSize: ControlHelper.LabelMedium, centerAlign: true);
            View.AddSubview(_message);
            
                        View.AddConstraints(
                _message.GetConstraints(new List<ControlHelper.ConstraintOption>
                {
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.TopBottom, SecondView = title, Value = 100},
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.MiddleH, SecondView = View},                            
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.Left, SecondView = View, Value = ControlHelper.DefaultMarginH},                                
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.Right, SecondView = View, Value = ControlHelper.DefaultMarginH}
                }));

            // The callback trims the typed text before storing it in BackupKey, so a key entered
            // as " abc " is verified as "abc", and a field holding only spaces gives an empty
            // string. The null-conditional reads keep the callback from throwing if it runs while
            // the field or its value is null.
            _textBackupKey = ControlHelper.GetAKeyDownTextField(() =>
            {
                _viewModel.BackupKey = _textBackupKey?.StringValue?.Trim();
                // This is the same path as the verify button: store BackupKey first, then run
                // VerifyCodeCommand with the parameter "verify". The command therefore always sees
                // the freshly trimmed value.
                _viewModel.VerifyCodeCommand.Execute("verify");
            }, TextProvider.GetValue("enter_backup_code"), centerAlign: true);
            
            View.AddSubview(_textBackupKey);

            View.AddConstraints(
                _textBackupKey.GetConstraints(new List<ControlHelper.ConstraintOption>
                {
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.TopBottom, SecondView = _message, Value = 20},
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.MiddleH, SecondView = View},                            
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.Left, SecondView = View, Value = ControlHelper.DefaultMarginH},                                
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.Right, SecondView = View, Value = ControlHelper.DefaultMarginH}
                }));

            var btnVerify = ControlHelper.GetAButton(TextProvider.GetValue("verify"));
            btnVerify.Activated += (s, e) =>
            {
                // Reads the text field at click time, trimmed as in the field's own callback,
                // before running the verify command.
                _viewModel.BackupKey = _textBackupKey.StringValue?.Trim();
                _viewModel.VerifyCodeCommand.Execute("verify");
                ((NSButton)s).Bordered = true;
                ((NSButton)s).Bordered =  false;
                
            };
            View.AddSubview(btnVerify);
            
                        View.AddConstraints(
                btnVerify.GetConstraints(new List<ControlHelper.ConstraintOption>
                {
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.TopBottom, SecondView = _textBackupKey, Value = 10},
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.MiddleH, SecondView = View},                            
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.Left, SecondView = View, Value = ControlHelper.DefaultMarginH},                                
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.Right, SecondView = View, Value = ControlHelper.DefaultMarginH},
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.Height, Value = ControlHelper.DefaultButtonHeight}
                }));

            // Stays null when EnableReset is false, which the cancel button's anchor relies on.
            // EnableReset is read only while the layout is built, so a later change takes effect
            // only at the next rebuild.
            NSButton btnReset = null;
            if (_viewModel.EnableReset)
            {
                btnReset = ControlHelper.GetAButton(TextProvider.GetValue("reset_backup_key"), true);
                btnReset.Activated += (s, e) =>
                {
                    // Passes no parameter, unlike the verify command, which receives "verify".
                    _viewModel.ResetCodeCommand.Execute(null);
                    ((NSButton)s).Bordered = true;
                    ((NSButton)s).Bordered =  false;
                
                };
                View.AddSubview(btnReset);

                View.AddConstraints(
                    btnReset.GetConstraints(new List<ControlHelper.ConstraintOption>
                    {
                        new ControlHelper.ConstraintOption
                            {Constraint = ControlHelper.Constraint.TopBottom, SecondView = btnVerify, Value = 10},
                        new ControlHelper.ConstraintOption {Constraint = ControlHelper.Constraint.MiddleH, SecondView = View},
                        new ControlHelper.ConstraintOption
                        {
                            Constraint = ControlHelper.Constraint.Left, SecondView = View,
                            Value = ControlHelper.DefaultMarginH
                        },
                        new ControlHelper.ConstraintOption
                        {
                            Constraint = ControlHelper.Constraint.Right, SecondView = View,
                            Value = ControlHelper.DefaultMarginH
                        },
                        new ControlHelper.ConstraintOption
                            {Constraint = ControlHelper.Constraint.Height, Value = ControlHelper.DefaultButtonHeight}
                    }));
            }

            // Cancel is anchored to btnReset when it exists and to btnVerify otherwise. This way
            // the column has no gap whether or not the reset button was added.
            var btnCancel = ControlHelper.GetAButton(TextProvider.GetValue("cancel"), true);
            btnCancel.Activated += (s, e) =>
            {
                _viewModel.CancelVerificationCommand.Execute(null);
                ((NSButton)s).Bordered = true;
                ((NSButton)s).Bordered =  false;
                
            };
            View.AddSubview(btnCancel);
            
                        View.AddConstraints(
                btnCancel.GetConstraints(new List<ControlHelper.ConstraintOption>
                {
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.TopBottom, SecondView = btnReset ?? btnVerify, Value = 10},
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.MiddleH, SecondView = View},                            
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.Left, SecondView = View, Value = ControlHelper.DefaultMarginH},                                
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.Right, SecondView = View, Value = ControlHelper.DefaultMarginH},
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.Height, Value = ControlHelper.DefaultButtonHeight}
                }));

            // Created empty instead of from the view model's ErrorMessage. An error already
            // present before the rebuild appears only after the next ErrorMessage change.
            _errorMessage = ControlHelper.GetALabel(string.Empty, fontSize: ControlHelper.LabelMedium, centerAlign: true);
            _errorMessage.TextColor = ControlHelper.GetErrorColor();
            View.AddSubview(_errorMessage);
            
                        View.AddConstraints(
                _errorMessage.GetConstraints(new List<ControlHelper.ConstraintOption>
                {
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.TopBottom, SecondView = btnCancel, Value = 40},
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.MiddleH, SecondView = View},                            
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.Left, SecondView = View, Value = ControlHelper.DefaultMarginH},                                
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.Right, SecondView = View, Value = ControlHelper.DefaultMarginH}
                }));

            // A new spinner replaces the old field value. Its shown or hidden state changes only
            // on the next IsBusy notification, so the current IsBusy value is not applied here.
            _busyIndicator = ControlHelper.GetAProgressSpinner();
            View.AddSubview(_busyIndicator);
            
                        View.AddConstraints(
                _busyIndicator.GetConstraints(new List<ControlHelper.ConstraintOption>
                {
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.TopBottom, SecondView = _errorMessage, Value = 10},
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.MiddleH, SecondView = View},                            
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.Width, Value = ControlHelper.DefaultBusySize},                            
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.Height, Value = ControlHelper.DefaultBusySize}
                }));

        }

        /// <summary>
        /// Send email visible view
        /// </summary>
        private void SendEmailVisibleView()
        {
            // Clears the toast and every subview exactly as VerifyVisibleView does, so switching
            // between the two layouts never leaves controls from the other.
            _toastMessage.RemoveFromView();
            while(View.Subviews.Length > 0)
            {
                View.Subviews[0].RemoveFromSuperview();
            }
            
            // Same top-to-bottom chain as the verify layout. Below the 100-gap message come the
            // generated key 10 down, two notice labels 10 apart, then copy, send-email and
            // continue buttons 20 apart, the error label 40 below continue, and the spinner 10
            // below that.
            var image = ControlHelper.GetAnImage(ControlHelper.DefaultLogoSize, ControlHelper.DefaultLogoSize, "ic_safeid_black", false);
            View.AddSubview(image);
            
                        View.AddConstraints(
                image.GetConstraints(new List<ControlHelper.ConstraintOption>
                {
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.Top, SecondView = View, Value = 25},
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.MiddleH, SecondView = View},                            
                    new ControlHelper.ConstraintOption {Constraint = ControlHelper.Constraint.Width, Value = ControlHelper.DefaultLogoSize},
                    new ControlHelper.ConstraintOption {Constraint = ControlHelper.Constraint.Height, Value = ControlHelper.DefaultLogoSize}
                }));

            var title = ControlHelper.GetALabel(TextProvider.GetValue("backup_key"), fontSize: ControlHelper.LabelLarge, textColor: true, centerAlign: true);
            View.AddSubview(title);
            
                        View.AddConstraints(
                title.GetConstraints(new List<ControlHelper.ConstraintOption>
                {
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.TopBottom, SecondView = image, Value = 10},
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.MiddleH, SecondView = View},                            
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.Left, SecondView = View, Value = ControlHelper.DefaultMarginH},                                
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.Right, SecondView = View, Value = ControlHelper.DefaultMarginH}
                }));

            _message = ControlHelper.GetALabel(_viewModel.Message ?? string.Empty, fontSize: ControlHelper.LabelMedium, centerAlign: true);
            View.AddSubview(_message);
            
                        View.AddConstraints(
                _message.GetConstraints(new List<ControlHelper.ConstraintOption>
                {
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.TopBottom, SecondView = title, Value = 100},
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.MiddleH, SecondView = View},                            
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.Left, SecondView = View, Value = ControlHelper.DefaultMarginH},                                
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.Right, SecondView = View, Value = ControlHelper.DefaultMarginH}
                }));

            // Shows GeneratedBackupKey as it is at build time, with null shown as empty. A later
            // change to that property does not update this label.
            _generatedBackupKey = ControlHelper.GetALabel(_viewModel.GeneratedBackupKey ?? string.Empty, fontSize: ControlHelper.LabelMedium, textColor: true, centerAlign: true);
            View.AddSubview(_generatedBackupKey);
            
                        View.AddConstraints(
                _generatedBackupKey.GetConstraints(new List<ControlHelper.ConstraintOption>
                {
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.TopBottom, SecondView = _message, Value = 10},
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.MiddleH, SecondView = View},                            
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.Left, SecondView = View, Value = ControlHelper.DefaultMarginH},                                
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.Right, SecondView = View, Value = ControlHelper.DefaultMarginH}
                }));
            
            // Both notice labels take fixed text from TextProvider and hold no field reference, so
            // nothing updates them after the build.
            var importantMsg1 = ControlHelper.GetALabel(TextProvider.GetValue("backup_key_save_important_msg_1"), fontSize: ControlHelper.LabelMedium, centerAlign: true);
            View.AddSubview(importantMsg1);

            View.AddConstraints(
                importantMsg1.GetConstraints(new List<ControlHelper.ConstraintOption>
                {
                    new ControlHelper.ConstraintOption
                        {Constraint = ControlHelper.Constraint.TopBottom, SecondView = _generatedBackupKey, Value = 10},
                    new ControlHelper.ConstraintOption {Constraint = ControlHelper.Constraint.MiddleH, SecondView = View},
                    new ControlHelper.ConstraintOption {Constraint = ControlHelper.Constraint.Left, SecondView = View, Value = ControlHelper.DefaultMarginH},
                    new ControlHelper.ConstraintOption
                        {Constraint = ControlHelper.Constraint.Right, SecondView = View, Value = ControlHelper.DefaultMarginH}
                }));
            
            var importantMsg2 = ControlHelper.GetALabel(TextProvider.GetValue("backup_key_save_important_msg_2"), fontSize: ControlHelper.LabelMedium, centerAlign: true);
            View.AddSubview(importantMsg2);

            View.AddConstraints(
                importantMsg2.GetConstraints(new List<ControlHelper.ConstraintOption>
                {
                    new ControlHelper.ConstraintOption
                        {Constraint = ControlHelper.Constraint.TopBottom, SecondView = importantMsg1, Value = 10},
                    new ControlHelper.ConstraintOption {Constraint = ControlHelper.Constraint.MiddleH, SecondView = View},
                    new ControlHelper.ConstraintOption {Constraint = ControlHelper.Constraint.Left, SecondView = View, Value = ControlHelper.DefaultMarginH},
                    new ControlHelper.ConstraintOption
                        {Constraint = ControlHelper.Constraint.Right, SecondView = View, Value = ControlHelper.DefaultMarginH}
                }));

            var btnCopyKey = ControlHelper.GetAButton(TextProvider.GetValue("copy_to_clipboard"));
            btnCopyKey.Activated += (s, e) =>
            {
                // Runs CopyCommand with no parameter. What gets copied is left to the view model.
                _viewModel.CopyCommand.Execute(null);
                ((NSButton)s).Bordered = true;
                ((NSButton)s).Bordered =  false;
                
            };
            View.AddSubview(btnCopyKey);
                        View.AddConstraints(
                btnCopyKey.GetConstraints(new List<ControlHelper.ConstraintOption>
                {
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.TopBottom, SecondView = importantMsg2, Value = 20},
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.MiddleH, SecondView = View},                            
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.Left, SecondView = View, Value = ControlHelper.DefaultMarginH},                                
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.Right, SecondView = View, Value = ControlHelper.DefaultMarginH},                                
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.Height, Value = ControlHelper.DefaultButtonHeight}
                }));
            
            var btnSendEmail = ControlHelper.GetAButton(TextProvider.GetValue("send_email_backup_key"));
            btnSendEmail.Activated += (s, e) =>
            {
                // Runs SendEmailCommand with no parameter. Its result reaches the screen only
                // through the Message, ErrorMessage, IsBusy or ShowSnackBar cases.
                _viewModel.SendEmailCommand.Execute(null);
                ((NSButton)s).Bordered = true;
                ((NSButton)s).Bordered =  false;
                
            };
            View.AddSubview(btnSendEmail);
                        View.AddConstraints(
                btnSendEmail.GetConstraints(new List<ControlHelper.ConstraintOption>
                {
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.TopBottom, SecondView = btnCopyKey, Value = 20},
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.MiddleH, SecondView = View},                            
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.Left, SecondView = View, Value = ControlHelper.DefaultMarginH},                                
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.Right, SecondView = View, Value = ControlHelper.DefaultMarginH},                                
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.Height, Value = ControlHelper.DefaultButtonHeight}
                }));

            btnContinueToApp = ControlHelper.GetAButton(TextProvider.GetValue("continue_to_app"), true);
            btnContinueToApp.Activated += (s, e) =>
            {
                // Runs ContinueToAppCommand with no parameter. Leaving this screen is up to the
                // view model, not this controller.
                _viewModel.ContinueToAppCommand.Execute(null);
                ((NSButton)s).Bordered = true;
                ((NSButton)s).Bordered =  false;
                
            };
            View.AddSubview(btnContinueToApp);
            
                        View.AddConstraints(
                btnContinueToApp.GetConstraints(new List<ControlHelper.ConstraintOption>
                {
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.TopBottom, SecondView = btnSendEmail, Value = 20},
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.MiddleH, SecondView = View},                            
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.Left, SecondView = View, Value = ControlHelper.DefaultMarginH},                                
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.Right, SecondView = View, Value = ControlHelper.DefaultMarginH},
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.Height, Value = ControlHelper.DefaultButtonHeight}
                }));
            
            // As in the verify layout, the error label starts empty, and the previous layout's
            // label is replaced in the field.
            _errorMessage = ControlHelper.GetALabel(string.Empty, fontSize: ControlHelper.LabelMedium, centerAlign: true);
            _errorMessage.TextColor = ControlHelper.GetErrorColor();
            View.AddSubview(_errorMessage);
            
                        View.AddConstraints(
                _errorMessage.GetConstraints(new List<ControlHelper.ConstraintOption>
                {
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.TopBottom, SecondView = btnContinueToApp, Value = 40},
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.MiddleH, SecondView = View},                            
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.Left, SecondView = View, Value = ControlHelper.DefaultMarginH},                                
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.Right, SecondView = View, Value = ControlHelper.DefaultMarginH}
                }));

            // Replaces the spinner in the field. The IsBusy case now drives only this new one,
            // since the old spinner was removed with the other subviews.
            _busyIndicator = ControlHelper.GetAProgressSpinner();
            View.AddSubview(_busyIndicator);
            
                        View.AddConstraints(
                _busyIndicator.GetConstraints(new List<ControlHelper.ConstraintOption>
                {
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.TopBottom, SecondView = _errorMessage, Value = 10},
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.MiddleH, SecondView = View},                            
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.Width, Value = ControlHelper.DefaultBusySize},                            
                    new ControlHelper.ConstraintOption { Constraint = ControlHelper.Constraint.Height, Value = ControlHelper.DefaultBusySize}
                }));

        }

        void ReleaseDesignerOutlets()
        {
        }
    }
}
