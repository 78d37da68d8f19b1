/*
 * Builds the account screen in code and keeps it in step with a view model. The constructor
 * resolves the platform service and the view model, subscribes to property changes and installs
 * the sync, menu and toolbar callbacks. ViewDidLoad then stacks a logo, the primary identity, the
 * backup key with copy and email buttons, and a spinner, and asks the view model to load. After
 * that, property notifications push values into the controls, while menu commands and button
 * clicks run view model commands. The backup key row stays hidden until SendEmailVisible turns
 * true.
 */
using Ralmefen.SafeId.Base.Extensions;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.ViewModels;
using Ralmefen.SafeId.Authenticator.Mc.Services;
using System;
using System.Collections.Generic;
using AppKit;
using Foundation;
using Ralmefen.SafeId.Authenticator.Mc.Helpers;
using Ralmefen.SafeId.Authenticator.Mc.Views;
using System.ComponentModel;
using static Ralmefen.SafeId.Authenticator.Mc.Helpers.ControlHelper;

namespace Ralmefen.SafeId.Authenticator.Mc
{
    [Register("MyAccountViewController")]
    public partial class MyAccountViewController : NSViewController
    {
        /// <summary>
        /// Source of every displayed value and every command; its PropertyChanged drives
        /// ViewModelPropertyChanged.
        /// </summary>
        MyAccountViewModel _viewModel;
        /// <summary>
        /// The cast to the concrete type exposes the callback properties set in the constructor.
        /// </summary>
        private PlatformService _platformService;
        /// <summary>
        /// Null until InitialView runs, which is why the IsBusy case checks it before use.
        /// </summary>
        private NSProgressIndicator _busyIndicator;
        /// <summary>
        /// These controls are created by InitialView and replaced each time it runs; the handler
        /// writes into whichever instances are current.
        /// </summary>
        NSTextField _primaryIdentity;
        NSTextField _backupKey;
        NSButton _btnCopy;
        NSButton _btnEmail;
        ToastMessage _toastMessage;

        /// <summary>
        /// The callbacks are assigned rather than subscribed, so each replaces any handler stored
        /// earlier on the same service object.
        /// </summary>
        public MyAccountViewController(IntPtr handle) : base(handle)
        {
            _platformService = BaseAppNavigation.Resolve<IPlatformService>() as PlatformService;
            _viewModel = BaseAppNavigation.Resolve<MyAccountViewModel>();
            _viewModel.PropertyChanged += ViewModelPropertyChanged;
            _platformService.SyncClickCallback = () =>
            {
                // A sync click reloads from the remote side instead of reusing local data.
                _viewModel.LoadFromRemoteCommand.Execute();
            };
            _platformService.MenuClickCallback = MenuClicked;
            // The view model calls this with cloud availability, which decides whether the sync
            // button appears.
            _viewModel.AddToolbarItemsCallback = UpdateToolbarItems;
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            _platformService.ControlMenuItem(false, new List<string>() { "my_account" });
            _platformService.ChangeTitleCallback(TextProvider.GetValue("register"));
            _toastMessage = new ToastMessage();
            InitialView();
            // The toast is added only after InitialView because InitialView first removes every
            // subview of View, which would drop it. Added last, it is also drawn above the other
            // controls.
            _toastMessage.AddToView(View);
            // Loading comes last so that the notifications it raises find the controls already
            // built.
            _viewModel.LoadData();
        }

        private void UpdateToolbarItems(bool cloudAvailable)
        {
            // Only reveals the button; a false value leaves its visibility as it was.
            if (cloudAvailable)
            {
                _platformService.SetSyncButtonVisibleCallback(true);
            }
        }
        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the IsBusy case checks for a missing control; the other cases assume
            // InitialView has already created theirs.
            switch (e.PropertyName)
            {
                case "IsBusy":
                    if (_busyIndicator != null)
                    {
                        // Busy shows the spinner and starts it; not busy only hides it.
                        _busyIndicator.Hidden = !_viewModel.IsBusy;
                        if (_viewModel.IsBusy)
                        {
                            _busyIndicator.StartAnimation(null);
                        }
                    }
                    break;
                case "PrimaryIdentity":
                    _primaryIdentity.StringValue = _viewModel.PrimaryIdentity ?? string.Empty;
                    break;
                case "SendEmailVisible":
                    // Only reveals the row; hiding happens once, at the end of InitialView. The
                    // key text is copied here because the label was created with the value as it
                    // stood then.
                    if (_viewModel.SendEmailVisible)
                    {
                        _backupKey.StringValue = _viewModel.BackupKey;
                        _backupKey.Hidden = false;
                        _btnCopy.Hidden = false;
                        _btnEmail.Hidden = false;
                    }
                    break;
                case "ShowSnackBar":
                    // Any notification named ShowSnackBar shows DialogMessage; the property's own
                    // value is not read.
                    _toastMessage.ShowMessageView(View, _viewModel.DialogMessage, true);
                    break;
                default: break;
            }
        }

        /// <summary>
        /// The id argument is unused, and unknown commands are ignored.
        /// </summary>
        private void MenuClicked(string command, Guid id)
        {
            switch (command)
            {
                case "view_backup_key":
                    _viewModel.DisplayBackupKeyCommand.Execute();
                    break;
                case "reset_backup_key":
                    _viewModel.ResetCodeCommand.Execute();
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Clears View, then chains each control 10 points below the previous one, starting from
        /// the logo. Moving the logo therefore moves the whole stack.
        /// </summary>
        private void InitialView()
        {
            while (View.Subviews.Length > 0) View.Subviews[0].RemoveFromSuperview();

            var imageLogo = ControlHelper.GetAnImage(ControlHelper.DefaultLogoSize, ControlHelper.DefaultLogoSize, "ic_accounts_red");
            View.AddSubview(imageLogo);
            // The logo is fixed at 80 by 80, centred horizontally and offset by -100 from the
            // vertical centre.
            View.AddConstraints(ControlHelper.GetConstraints(imageLogo, new List<ConstraintOption>()
            {
                new ConstraintOption{Constraint = ControlHelper.Constraint.MiddleV, SecondView = View, Value=-100},
                new ConstraintOption{Constraint = ControlHelper.Constraint.MiddleH, SecondView = View,Value=0 },
                new ConstraintOption{Constraint = ControlHelper.Constraint.Width, SecondView = null, Value=80},
                new ConstraintOption{Constraint = ControlHelper.Constraint.Height, SecondView = null,Value=80 }
            }));

            //Label-PrimaryIndentity
            _primaryIdentity = ControlHelper.GetALabel(_viewModel.PrimaryIdentity ?? string.Empty, ControlHelper.LabelMedium, false, true, true, true);
            View.AddSubview(_primaryIdentity);
            // The label is pinned at DefaultMarginH on both sides and centred, so long identities
            // are bounded by the view width.
            View.AddConstraints(ControlHelper.GetConstraints(_primaryIdentity, new List<ConstraintOption>()
            {
                new ConstraintOption{Constraint = ControlHelper.Constraint.TopBottom, SecondView = imageLogo, Value=10},
                new ConstraintOption{Constraint = ControlHelper.Constraint.MiddleH, SecondView = View,Value=0 },
                new ConstraintOption{Constraint = ControlHelper.Constraint.Left, SecondView = View, Value=ControlHelper.DefaultMarginH},
                new ConstraintOption{Constraint = ControlHelper.Constraint.Right, SecondView = View, Value=ControlHelper.DefaultMarginH}
            }));

            //Label-BackupKey
            _backupKey = ControlHelper.GetALabel(_viewModel.BackupKey ?? string.Empty, ControlHelper.LabelMedium, false, true, true, true);
            View.AddSubview(_backupKey);
            View.AddConstraints(ControlHelper.GetConstraints(_backupKey, new List<ConstraintOption>()
            {
                new ConstraintOption{Constraint = ControlHelper.Constraint.TopBottom, SecondView = _primaryIdentity, Value=10},
                new ConstraintOption{Constraint = ControlHelper.Constraint.MiddleH, SecondView = View,Value=0 },
                new ConstraintOption{Constraint = ControlHelper.Constraint.Left, SecondView = View, Value=ControlHelper.DefaultMarginH},
                new ConstraintOption{Constraint = ControlHelper.Constraint.Right, SecondView = View, Value=ControlHelper.DefaultMarginH}
            }));

            //Button-CopyBackupKey
            _btnCopy = ControlHelper.GetAButton(TextProvider.GetValue("copy_to_clipboard"));
            // Runs the copy command, then sets Bordered to true and back to false, leaving the
            // button borderless.
            _btnCopy.Activated += (s, e) =>
            {
                _viewModel.CopyCommand.Execute();
                var button = s as NSButton;
                button.Bordered = true;
                button.Bordered = false;
            };
            View.AddSubview(_btnCopy);
            // The height is fixed at DefaultButtonHeight; the width follows the side margins.
            View.AddConstraints(ControlHelper.GetConstraints(_btnCopy, new List<ConstraintOption>()
            {
                new ConstraintOption{Constraint = ControlHelper.Constraint.TopBottom, SecondView = _backupKey, Value=10},
                new ConstraintOption{Constraint = ControlHelper.Constraint.MiddleH, SecondView = View,Value=0 },
                new ConstraintOption{Constraint = ControlHelper.Constraint.Left, SecondView = View, Value=ControlHelper.DefaultMarginH},
                new ConstraintOption{Constraint = ControlHelper.Constraint.Right, SecondView = View, Value=ControlHelper.DefaultMarginH},
                new ConstraintOption{Constraint = ControlHelper.Constraint.Height, SecondView = null, Value=ControlHelper.DefaultButtonHeight}
            }));

            //Button-SendBackupKey
            _btnEmail = ControlHelper.GetAButton(TextProvider.GetValue("send_email_backup_key"));
            // Same pattern as the copy button, but running the send email command.
            _btnEmail.Activated += (s, e) =>
            {
                _viewModel.SendEmailCommand.Execute();
                var button = s as NSButton;
                button.Bordered = true;
                button.Bordered = false;
            };
            View.AddSubview(_btnEmail);
            View.AddConstraints(ControlHelper.GetConstraints(_btnEmail, new List<ConstraintOption>()
            {
                new ConstraintOption{Constraint = ControlHelper.Constraint.TopBottom, SecondView = _btnCopy, Value=10},
                new ConstraintOption{Constraint = ControlHelper.Constraint.MiddleH, SecondView = View,Value=0 },
                new ConstraintOption{Constraint = ControlHelper.Constraint.Left, SecondView = View, Value=ControlHelper.DefaultMarginH},
                new ConstraintOption{Constraint = ControlHelper.Constraint.Right, SecondView = View, Value=ControlHelper.DefaultMarginH},
                new ConstraintOption{Constraint = ControlHelper.Constraint.Height, SecondView = null, Value=ControlHelper.DefaultButtonHeight}
            }));

            //Progress-spinner
            _busyIndicator = ControlHelper.GetAProgressSpinner();
            View.AddSubview(_busyIndicator);
            // Hidden views still take part in Auto Layout, so the spinner keeps its place below
            // the email button even while those rows are hidden.
            View.AddConstraints(ControlHelper.GetConstraints(_busyIndicator, new List<ConstraintOption>()
            {
                new ConstraintOption{Constraint = ControlHelper.Constraint.TopBottom, SecondView = _btnEmail, Value=10},
                new ConstraintOption{Constraint = ControlHelper.Constraint.MiddleH, SecondView = View,Value=0 },
                new ConstraintOption{Constraint = ControlHelper.Constraint.Width, SecondView = null, Value=ControlHelper.DefaultBusySize},
                new ConstraintOption{Constraint = ControlHelper.Constraint.Height, SecondView = null, Value=ControlHelper.DefaultBusySize}
            }));

            //hide these buttons at first
            if (!_viewModel.SendEmailVisible)
            {
                // If SendEmailVisible is already true here, the row shows at once with the
                // BackupKey value read when the label was created.
                _backupKey.Hidden = true;
                _btnCopy.Hidden = true;
                _btnEmail.Hidden = true;
            }
        }
    }
}
