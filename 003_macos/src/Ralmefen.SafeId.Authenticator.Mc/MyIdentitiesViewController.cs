/*
 * Drives the macOS screen that lists the user's identities and hosts an overlay panel for adding
 * one. The constructor resolves a UserIdentitiesViewModel and a PlatformService, routes the
 * platform's sync and menu callbacks into view-model commands, and subscribes to PropertyChanged.
 * ViewDidLoad then builds a hidden overlay covering the whole view and asks the view model to load
 * its data. From then on the screen reacts to menu clicks and to property-change notifications:
 * the identity list rebinds the table, busy and sync-time changes update outlets, and
 * IdentityAddDisplay together with IdentityVisible decide whether the overlay is hidden or shows
 * the identity form or the verification form. Each form is rebuilt from scratch whenever it is
 * shown and reassigns the shared _errorMessage, _busyIndicator and _infoMessage fields, so those
 * fields refer to the controls of the most recent build.
 */
using System;
using AppKit;
using Ralmefen.SafeId.Authenticator.Mc.DataSource;
using Ralmefen.SafeId.Authenticator.Mc.Helpers;
using Ralmefen.SafeId.Authenticator.Mc.Services;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.ViewModels;
using Ralmefen.SafeId.Base.Interfaces;
using System.ComponentModel;
using Ralmefen.SafeId.Base.Helpers;
using System.Linq;
using System.Collections.Generic;

namespace Ralmefen.SafeId.Authenticator.Mc {
    public partial class MyIdentitiesViewController : NSViewController {
        /// <summary>
        /// View model resolved in the constructor; every command the screen runs and every property
        /// it displays comes from this one instance.
        /// </summary>
        UserIdentitiesViewModel _viewModel;
        /// <summary>
        /// Held as the concrete PlatformService so its callback properties can be assigned; the
        /// direct cast in the constructor throws InvalidCastException if the resolved
        /// IPlatformService is another type.
        /// </summary>
        PlatformService _platformService;
        /// <summary>
        /// Null until VerifyView or AddIdentityView first runs; each rebuild replaces it with a new
        /// label, so ErrorMessage updates go to the label of the form currently built.
        /// </summary>
        NSTextField _errorMessage;
        /// <summary>
        /// Confirmation field of the identity form; its callback reads this member rather than a
        /// local, so it uses whichever field the member holds when the callback fires.
        /// </summary>
        NSTextField _txtConfirmEmail;
        /// <summary>
        /// Code entry field of the verification form; both its key-down callback and the verify
        /// button read its text at the moment they fire.
        /// </summary>
        NSTextField _txtVerify;
        /// <summary>
        /// Spinner inside the overlay, separate from the BusyIndicator outlet; it is null until a
        /// form has been built, which is why the IsBusy handler checks it before use.
        /// </summary>
        NSProgressIndicator _busyIndicator;
        /// <summary>
        /// Info label of the latest build; its text is taken from InfoMessage once, when the form
        /// is built.
        /// </summary>
        NSTextField _infoMessage;
        /// <summary>
        /// Overlay created in ViewDidLoad and pinned over the whole view; the two form builders
        /// empty and refill it, and the flag handlers show or hide it.
        /// </summary>
        NSView _addIdentityView;

        /// <summary>
        /// The callbacks and the PropertyChanged subscription are set up here, so they are in place
        /// from the moment the controller is created from its native handle, before the view loads.
        /// </summary>
        public MyIdentitiesViewController (IntPtr handle) : base (handle) {
            _platformService = (PlatformService)BaseAppNavigation.Resolve<IPlatformService> ();
            _viewModel = BaseAppNavigation.Resolve<UserIdentitiesViewModel> ();
            // Subscribing before ViewDidLoad calls LoadData means the notifications raised during
            // that load reach ViewModelPropertyChanged.
            _viewModel.PropertyChanged += ViewModelPropertyChanged;
            // A sync click runs LoadFromRemoteCommand with a null parameter; the screen then
            // updates only through whatever property notifications the view model raises.
            _platformService.SyncClickCallback = () => {
                _viewModel.LoadFromRemoteCommand.Execute (null);
            };

            // Per-identity menu commands go to MenuClicked and main-menu commands to
            // MainMenuClicked; the view model calls UpdateToolbarItems with a flag saying whether
            // cloud sync is available.
            _platformService.UserIdentityMenuClickCallback = MenuClicked;
            _platformService.MenuClickCallback = MainMenuClicked;
            _viewModel.AddToolbarItemsCallback = UpdateToolbarItems;
        }

        /// <summary>
        /// Outlets are connected only by the time ViewDidLoad runs, so BusyIndicator and
        /// LblSyncedTime are first touched here, and the overlay is built before LoadData so later
        /// handlers can use _addIdentityView.
        /// </summary>
        public override void ViewDidLoad () {
            base.ViewDidLoad ();
            _platformService.ControlMenuItem (false, new List<string> () { "my_identities" });
            // The list spinner starts hidden and the sync label blank until IsBusy and
            // LastSyncTime notifications arrive.
            BusyIndicator.Hidden = true;

            LblSyncedTime.StringValue = string.Empty;

            _addIdentityView = new NSView ();
            // An AppKit view has no layer unless WantsLayer is true, so this must come before
            // Layer.BackgroundColor is set; the window background colour keeps the table
            // underneath from showing through.
            _addIdentityView.WantsLayer = true;
            _addIdentityView.Layer.BackgroundColor = NSColor.WindowBackground.CGColor;
            // Turned off so the explicit edge constraints below alone decide the overlay's frame,
            // without conflicting constraints generated from an autoresizing mask.
            _addIdentityView.TranslatesAutoresizingMaskIntoConstraints = false;

            // Priority 250 is the low default level, so hugging and compression resistance never
            // fight the edge constraints and the overlay takes whatever size View has.
            _addIdentityView.SetContentHuggingPriorityForOrientation (250f, NSLayoutConstraintOrientation.Horizontal);
            _addIdentityView.SetContentHuggingPriorityForOrientation (250f, NSLayoutConstraintOrientation.Vertical);

            _addIdentityView.SetContentCompressionResistancePriority (250f, NSLayoutConstraintOrientation.Horizontal);
            _addIdentityView.SetContentCompressionResistancePriority (250f, NSLayoutConstraintOrientation.Vertical);

            // Stays hidden until IdentityAddDisplay becomes true.
            _addIdentityView.Hidden = true;

            // The overlay must be in View's hierarchy before constraints relating it to View are
            // added to View.
            View.AddSubview (_addIdentityView);

            // Four options with Value 0 tie the overlay's Top, Bottom, Left and Right to View, so
            // it covers the screen edge to edge.
            View.AddConstraints(ControlHelper.GetConstraints(_addIdentityView, new List<ControlHelper.ConstraintOption>()
                {
                    new ControlHelper.ConstraintOption()
                    {
                        Constraint = ControlHelper.Constraint.Top,
                        SecondView = View,
                        Value = 0
                    },

                    new ControlHelper.ConstraintOption()
                    {
                        Constraint = ControlHelper.Constraint.Bottom,
                        SecondView = View,
                        Value = 0
                    },

                    new ControlHelper.ConstraintOption()
                    {
                        Constraint = ControlHelper.Constraint.Left,
                        SecondView = View,
                        Value = 0
                    },

                    new ControlHelper.ConstraintOption()
                    {
                        Constraint = ControlHelper.Constraint.Right,
                        SecondView = View,
                        Value = 0
                    }
                }));
            // Called last, once the overlay exists; the IdentityAddDisplay and IdentityVisible
            // handlers use _addIdentityView without a null check.
            _viewModel.LoadData ();
        }

        /// <summary>
        /// Only a true value changes anything: it asks the platform to show the sync button, while
        /// false leaves the button's current visibility untouched.
        /// </summary>
        void UpdateToolbarItems (bool cloudAvailable) {
            if (cloudAvailable) {
                _platformService.SetSyncButtonVisibleCallback.Invoke (true);
            }
        }

        /// <summary>
        /// Only the "add_identity" command is acted on, by running ShowAddIdentityCommand; any
        /// other command string is ignored and the id argument has no effect.
        /// </summary>
        void MainMenuClicked (string command, Guid id) {
            if (command == "add_identity") {
                _viewModel.ShowAddIdentityCommand.Execute (null);
            }
        }

        /// <summary>
        /// Passes the menu command string as the command parameter, unlike a table row click, which
        /// runs the same SelectItemCommand with null.
        /// </summary>
        void MenuClicked (string command, string identifier) {
            // Matches by exact, case-sensitive string equality; FirstOrDefault takes the first
            // match, so with duplicate Identity values only the first item receives the command.
            var item = _viewModel.IdentitiesList.FirstOrDefault (i => i.Identity == identifier);

            // An identifier with no matching item is dropped silently.
            if (item == null) {
                return;
            }
            item.SelectItemCommand.Execute (command);
        }

        /// <summary>
        /// Dispatches on the changed property name; names not listed, such as InfoMessage, are
        /// ignored. Two cases compare literal strings and the rest use nameof, which yields the
        /// bare member name, so nameof(_viewModel.IsBusy) is "IsBusy".
        /// </summary>
        void ViewModelPropertyChanged (object sender, PropertyChangedEventArgs e) {
            switch (e.PropertyName) {
                // A new data source and a new delegate are built on every notification, both given
                // the IdentitiesList reference current at that moment, so a list replaced later
                // shows only after the next Identities notification.
                case "Identities":
                    var dataSource = new UserIdentitiesDataSource (_viewModel.IdentitiesList);
                    TableIdentitiesList.DataSource = dataSource;
                    // A row selection in the table runs the item's SelectItemCommand with a null
                    // parameter.
                    TableIdentitiesList.Delegate = new UserIdentityListTableDelegate (_viewModel.IdentitiesList, (item) => {
                        item.SelectItemCommand.Execute (null);
                    });
                    break;

                case "LastSyncTime":
                    // A null LastSyncTime blanks the label rather than assigning null.
                    LblSyncedTime.StringValue = _viewModel.LastSyncTime ?? string.Empty;
                    break;

                case "ErrorMessage":
                    // Before either form has been built there is no error label, so the message is
                    // dropped; it is also not copied into labels built later, which start empty.
                    if (_errorMessage != null) {
                        _errorMessage.StringValue = _viewModel.ErrorMessage ?? string.Empty;
                    }
                    break;

                case nameof (_viewModel.IsBusy):
                    // Drives both the list spinner outlet and, once a form exists, the spinner
                    // inside the overlay, so the two start and stop together.
                    if (_viewModel.IsBusy) {
                        BusyIndicator.Hidden = false;
                        BusyIndicator.StartAnimation (null);
                        if (_busyIndicator != null) {
                            _busyIndicator.Hidden = false;
                            _busyIndicator.StartAnimation (null);
                        }
                    } else {
                        BusyIndicator.Hidden = true;
                        BusyIndicator.StopAnimation (null);
                        if (_busyIndicator != null) {
                            _busyIndicator.Hidden = true;
                            _busyIndicator.StopAnimation (null);
                        }
                    }
                    break;
                // IdentityAddDisplay decides whether the overlay shows and IdentityVisible which
                // form fills it: true and true builds the identity form, true and false builds the
                // verification form, and false hides the overlay while keeping its last content.
                case nameof (_viewModel.IdentityAddDisplay):
                    if (_viewModel.IdentityAddDisplay) {
                        _addIdentityView.Hidden = false;
                        if (_viewModel.IdentityVisible) {
                            AddIdentityView ();
                        } else {
                            VerifyView ();
                        }
                    } else {
                        _addIdentityView.Hidden = true;
                    }
                    break;

                // Same logic as the IdentityAddDisplay case, so changing either flag re-evaluates
                // both; each change while the overlay is shown rebuilds the form and discards any
                // text typed into it.
                case nameof (_viewModel.IdentityVisible):
                    if (_viewModel.IdentityAddDisplay) {
                        _addIdentityView.Hidden = false;
                        if (_viewModel.IdentityVisible) {
                            AddIdentityView ();
                        } else {
                            VerifyView ();
                        }
                    } else {
                        _addIdentityView.Hidden = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds the verification form as one column: logo 25 below the overlay top, title 10
        /// below the logo, info label 100 below the title, code field 20 below that, then verify,
        /// resend and cancel buttons 10 apart, the error label 40 below cancel and the spinner 10
        /// below the error label. Each call starts from an empty overlay.
        /// </summary>
        void VerifyView () {
            // Removes subviews one at a time from index 0, re-reading Subviews on every pass until
            // none remain; removing a view also drops the constraints that referred to it.
            while (_addIdentityView.Subviews.Length > 0) {
                _addIdentityView.Subviews[0].RemoveFromSuperview ();
            }

            var imvLogo = ControlHelper.GetAnImage (ControlHelper.DefaultLogoSize, ControlHelper.DefaultLogoSize, "ic_safeid_black");
            _addIdentityView.AddSubview (imvLogo);
            _addIdentityView.AddConstraints (ControlHelper.GetConstraints (imvLogo, new List<ControlHelper.ConstraintOption> () {
                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Top,
                    SecondView = _addIdentityView,
                    Value = 25
                },

                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.MiddleH,
                    SecondView = _addIdentityView,
                    Value = 0
                },

                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Width,
                    Value = ControlHelper.DefaultLogoSize
                },

                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Height,
                    Value = ControlHelper.DefaultLogoSize
                }
            }));

            // The title comes from TextProvider under the "add_identity" key, the same title
            // AddIdentityView shows.
            var lblInstruct = ControlHelper.GetALabel (TextProvider.GetValue ("add_identity"), ControlHelper.LabelLarge, true, true, true);
            _addIdentityView.AddSubview (lblInstruct);

            _addIdentityView.AddConstraints (ControlHelper.GetConstraints (lblInstruct, new List<ControlHelper.ConstraintOption> () {
                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.TopBottom,
                    SecondView = imvLogo,
                    Value = 10
                },

                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.MiddleH,
                    SecondView = _addIdentityView,
                    Value = 0
                },

                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Left,
                    SecondView = _addIdentityView,
                    Value = ControlHelper.DefaultMarginH
                },

                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Right,
                    SecondView = _addIdentityView,
                    Value = ControlHelper.DefaultMarginH
                }
            }));

            // InfoMessage is read only here, with null shown as empty text; a later InfoMessage
            // change does not reach this label until the form is rebuilt.
            _infoMessage = ControlHelper.GetALabel (_viewModel.InfoMessage ?? string.Empty, ControlHelper.LabelMedium, false, true, true);

            _addIdentityView.AddSubview (_infoMessage);

            _addIdentityView.AddConstraints (ControlHelper.GetConstraints (_infoMessage, new List<ControlHelper.ConstraintOption> () {
                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.TopBottom,
                    SecondView = lblInstruct,
                    Value = 100
                },

                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.MiddleH,
                    SecondView = _addIdentityView,
                    Value = 0
                },

                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Left,
                    SecondView = _addIdentityView,
                    Value = ControlHelper.DefaultMarginH
                },

                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Right,
                    SecondView = _addIdentityView,
                    Value = ControlHelper.DefaultMarginH
                }
            }));

            // The callback copies the field's text into LoginCode before running
            // SubmitLoginCodeCommand, so the command sees the current text; the null-conditional
            // read passes a null code rather than throwing if the field is null.
            _txtVerify = ControlHelper.GetAKeyDownTextField (() => {
                _viewModel.LoginCode = _txtVerify?.StringValue;
                _viewModel.SubmitLoginCodeCommand.Execute (null);
            }, TextProvider.GetValue ("enter_verification_code"), string.Empty);

            _addIdentityView.AddSubview (_txtVerify);
            _addIdentityView.AddConstraints (ControlHelper.GetConstraints (_txtVerify, new List<ControlHelper.ConstraintOption> {
                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.TopBottom,
                    SecondView = _infoMessage,
                    Value = 20
                },
                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.MiddleH,
                    SecondView = _addIdentityView,
                    Value = 0
                },
                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Left,
                    SecondView = _addIdentityView,
                    Value = ControlHelper.DefaultMarginH
                },
                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Right,
                    SecondView = _addIdentityView,
                    Value = ControlHelper.DefaultMarginH
                }
            }));

            // The verify, resend and cancel buttons each span the Left and Right margins at
            // DefaultButtonHeight, chained 10 apart by TopBottom options.
            var btnSubmit = ControlHelper.GetAButton (TextProvider.GetValue ("verify"));
            // LoginCode is set before the command runs, matching the field's callback; the
            // Bordered true-then-false pair leaves the button borderless after each press.
            btnSubmit.Activated += (s, e) => {
                _viewModel.LoginCode = _txtVerify.StringValue;
                _viewModel.SubmitLoginCodeCommand.Execute (null);
                (s as NSButton).Bordered = true;
                (s as NSButton).Bordered = false;
            };

            _addIdentityView.AddSubview (btnSubmit);
            _addIdentityView.AddConstraints (ControlHelper.GetConstraints (btnSubmit, new List<ControlHelper.ConstraintOption> {
                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.TopBottom,
                    SecondView = _txtVerify,
                    Value = 10
                },

                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Left,
                    SecondView = _addIdentityView,
                    Value = ControlHelper.DefaultMarginH
                },
                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Right,
                    SecondView = _addIdentityView,
                    Value = ControlHelper.DefaultMarginH
                },
                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Height,
                    Value = ControlHelper.DefaultButtonHeight
                }
            }));

            // Resend runs ResendCodeCommand without reading the code field, which keeps whatever
            // was typed.
            var btnResend = ControlHelper.GetAButton (TextProvider.GetValue ("resend_code"));
            btnResend.Activated += (s, e) => {
                _viewModel.ResendCodeCommand.Execute (null);
                (s as NSButton).Bordered = true;
                (s as NSButton).Bordered = false;
            };

            _addIdentityView.AddSubview (btnResend);
            _addIdentityView.AddConstraints (ControlHelper.GetConstraints (btnResend, new List<ControlHelper.ConstraintOption> {
                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.TopBottom,
                    SecondView = btnSubmit,
                    Value = 10
                },

                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Left,
                    SecondView = _addIdentityView,
                    Value = ControlHelper.DefaultMarginH
                },
                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Right,
                    SecondView = _addIdentityView,
                    Value = ControlHelper.DefaultMarginH
                },
                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Height,
                    Value = ControlHelper.DefaultButtonHeight
                }
            }));

            // Cancel runs CancelAddIdentityCommand; the overlay is hidden only if that command
            // sets IdentityAddDisplay to false and raises the notification handled above.
            var btnCancel = ControlHelper.GetAButton (TextProvider.GetValue ("cancel"), true);
            btnCancel.Activated += (s, e) => {
                _viewModel.CancelAddIdentityCommand.Execute (null);
                (s as NSButton).Bordered = true;
                (s as NSButton).Bordered = false;
            };

            _addIdentityView.AddSubview (btnCancel);
            _addIdentityView.AddConstraints (ControlHelper.GetConstraints (btnCancel, new List<ControlHelper.ConstraintOption> {
                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.TopBottom,
                    SecondView = btnResend,
                    Value = 10
                },

                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Left,
                    SecondView = _addIdentityView,
                    Value = ControlHelper.DefaultMarginH
                },
                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Right,
                    SecondView = _addIdentityView,
                    Value = ControlHelper.DefaultMarginH
                },
                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Height,
                    Value = ControlHelper.DefaultButtonHeight
                }
            }));

            // A fresh, empty error label replaces the previous one in _errorMessage and shows a
            // message only after the next ErrorMessage notification.
            _errorMessage = ControlHelper.GetALabel (string.Empty);

            _errorMessage.TextColor = ControlHelper.GetErrorColor ();
            _addIdentityView.AddSubview (_errorMessage);
            _addIdentityView.AddConstraints (ControlHelper.GetConstraints (_errorMessage, new List<ControlHelper.ConstraintOption> () {
                new ControlHelper.ConstraintOption () {
                    // The gap of 40 sets the error label further from the cancel button than the
                    // 10 used between buttons.
                    Constraint = ControlHelper.Constraint.TopBottom,
                    SecondView = btnCancel,
                    Value = 40
                },

                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.MiddleH,
                    SecondView = _addIdentityView,
                    Value = 0
                },

                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Left,
                    SecondView = _addIdentityView,
                    Value = ControlHelper.DefaultMarginH
                },

                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Right,
                    SecondView = _addIdentityView,
                    Value = ControlHelper.DefaultMarginH
                }
            }));

            // The new spinner replaces _busyIndicator; its state is not set from the current
            // IsBusy, so it follows the flag only from the next IsBusy notification.
            _busyIndicator = ControlHelper.GetAProgressSpinner ();

            _addIdentityView.AddSubview (_busyIndicator);
            _addIdentityView.AddConstraints (ControlHelper.GetConstraints (_busyIndicator, new List<ControlHelper.ConstraintOption> () {
                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.TopBottom,
                    SecondView = _errorMessage,
                    Value = 10
                },

                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.MiddleH,
                    SecondView = _addIdentityView,
                    Value = 0
                },

                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Width,
                    Value = ControlHelper.DefaultBusySize
                },

                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Height,
                    Value = ControlHelper.DefaultBusySize
                }
            }));
        }


        /// <summary>
        /// Builds the identity form in the same column as VerifyView: logo, title and info label at
        /// the same offsets, then the identity field 20 below the info label, the confirmation
        /// field 10 below, submit and cancel buttons 10 apart, the error label 40 below cancel and
        /// the spinner 10 below that. It has no resend button.
        /// </summary>
        void AddIdentityView () {
            // Clearing first means switching from the verification form leaves none of its
            // controls or constraints behind.
            while (_addIdentityView.Subviews.Length > 0) {
                _addIdentityView.Subviews[0].RemoveFromSuperview ();
            }

            var imvLogo = ControlHelper.GetAnImage (ControlHelper.DefaultLogoSize, ControlHelper.DefaultLogoSize, "ic_safeid_black");
            _addIdentityView.AddSubview (imvLogo);
            _addIdentityView.AddConstraints (ControlHelper.GetConstraints (imvLogo, new List<ControlHelper.ConstraintOption> () {
                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Top,
                    SecondView = _addIdentityView,
                    Value = 25
                },

                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.MiddleH,
                    SecondView = _addIdentityView,
                    Value = 0
                },

                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Width,
                    Value = ControlHelper.DefaultLogoSize
                },

                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Height,
                    Value = ControlHelper.DefaultLogoSize
                }
            }));

            var lblInstruct = ControlHelper.GetALabel (TextProvider.GetValue ("add_identity"), ControlHelper.LabelLarge, true, true, true);
            _addIdentityView.AddSubview (lblInstruct);

            _addIdentityView.AddConstraints (ControlHelper.GetConstraints (lblInstruct, new List<ControlHelper.ConstraintOption> () {
                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.TopBottom,
                    SecondView = imvLogo,
                    Value = 10
                },

                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.MiddleH,
                    SecondView = _addIdentityView,
                    Value = 0
                },

                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Left,
                    SecondView = _addIdentityView,
                    Value = ControlHelper.DefaultMarginH
                },

                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Right,
                    SecondView = _addIdentityView,
                    Value = ControlHelper.DefaultMarginH
                }
            }));

            // InfoMessage is read once here, with null shown as empty, exactly as in VerifyView.
            _infoMessage = ControlHelper.GetALabel (_viewModel.InfoMessage ?? string.Empty, ControlHelper.LabelMedium, false, true, true);

            _addIdentityView.AddSubview (_infoMessage);

            _addIdentityView.AddConstraints (ControlHelper.GetConstraints (_infoMessage, new List<ControlHelper.ConstraintOption> () {
                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.TopBottom,
                    SecondView = lblInstruct,
                    Value = 100
                },

                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.MiddleH,
                    SecondView = _addIdentityView,
                    Value = 0
                },

                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Left,
                    SecondView = _addIdentityView,
                    Value = ControlHelper.DefaultMarginH
                },

                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Right,
                    SecondView = _addIdentityView,
                    Value = ControlHelper.DefaultMarginH
                }
            }));

            // Plain field with no callback of its own; its text is read only when the confirmation
            // field's callback or the submit button fires.
            var txtEmail = ControlHelper.GetATextField (TextProvider.GetValue ("enter_login_identity"));

            _addIdentityView.AddSubview (txtEmail);
            _addIdentityView.AddConstraints (ControlHelper.GetConstraints (txtEmail, new List<ControlHelper.ConstraintOption> {
                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.TopBottom,
                    SecondView = _infoMessage,
                    Value = 20
                },
                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.MiddleH,
                    SecondView = _addIdentityView,
                    Value = 0
                },
                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Left,
                    SecondView = _addIdentityView,
                    Value = ControlHelper.DefaultMarginH
                },
                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Right,
                    SecondView = _addIdentityView,
                    Value = ControlHelper.DefaultMarginH
                }
            }));
            // The callback copies both fields into Identity and ConfirmIdentity before
            // SubmitIdentityCommand runs; txtEmail is the local of this build, captured by the
            // closure, while the confirmation field is read through _txtConfirmEmail.
            _txtConfirmEmail = ControlHelper.GetAKeyDownTextField (() => {
                _viewModel.Identity = txtEmail.StringValue;
                _viewModel.ConfirmIdentity = _txtConfirmEmail?.StringValue;
                _viewModel.SubmitIdentityCommand.Execute (null);
            }, TextProvider.GetValue ("confirm_login_identity"), string.Empty);

            _addIdentityView.AddSubview (_txtConfirmEmail);
            _addIdentityView.AddConstraints (ControlHelper.GetConstraints (_txtConfirmEmail, new List<ControlHelper.ConstraintOption> {
                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.TopBottom,
                    SecondView = txtEmail,
                    Value = 10
                },
                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.MiddleH,
                    SecondView = _addIdentityView,
                    Value = 0
                },
                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Left,
                    SecondView = _addIdentityView,
                    Value = ControlHelper.DefaultMarginH
                },
                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Right,
                    SecondView = _addIdentityView,
                    Value = ControlHelper.DefaultMarginH
                }
            }));
            // Tab from the identity field moves focus to the confirmation field.
            txtEmail.NextKeyView = _txtConfirmEmail;

            // The submit button makes the same assignments, in the same order, as the confirmation
            // field's callback, so the button and the key submit identical values.
            var btnSubmit = ControlHelper.GetAButton (TextProvider.GetValue ("submit"));
            btnSubmit.Activated += (s, e) => {
                _viewModel.Identity = txtEmail.StringValue;
                _viewModel.ConfirmIdentity = _txtConfirmEmail.StringValue;
                _viewModel.SubmitIdentityCommand.Execute (null);
                (s as NSButton).Bordered = true;
                (s as NSButton).Bordered = false;
            };

            _addIdentityView.AddSubview (btnSubmit);
            _addIdentityView.AddConstraints (ControlHelper.GetConstraints (btnSubmit, new List<ControlHelper.ConstraintOption> {
                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.TopBottom,
                    SecondView = _txtConfirmEmail,
                    Value = 10
                },

                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Left,
                    SecondView = _addIdentityView,
                    Value = ControlHelper.DefaultMarginH
                },
                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Right,
                    SecondView = _addIdentityView,
                    Value = ControlHelper.DefaultMarginH
                },
                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Height,
                    Value = ControlHelper.DefaultButtonHeight
                }
            }));

            // Same cancel command as in VerifyView; hiding the overlay again depends on
            // IdentityAddDisplay becoming false.
            var btnCancel = ControlHelper.GetAButton (TextProvider.GetValue ("cancel"), true);
            btnCancel.Activated += (s, e) => {
                _viewModel.CancelAddIdentityCommand.Execute (null);
                (s as NSButton).Bordered = true;
                (s as NSButton).Bordered = false;
            };

            _addIdentityView.AddSubview (btnCancel);
            _addIdentityView.AddConstraints (ControlHelper.GetConstraints (btnCancel, new List<ControlHelper.ConstraintOption> {
                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.TopBottom,
                    SecondView = btnSubmit,
                    Value = 10
                },

                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Left,
                    SecondView = _addIdentityView,
                    Value = ControlHelper.DefaultMarginH
                },
                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Right,
                    SecondView = _addIdentityView,
                    Value = ControlHelper.DefaultMarginH
                },
                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Height,
                    Value = ControlHelper.DefaultButtonHeight
                }
            }));

            // As in VerifyView, the new empty error label replaces _errorMessage and shows nothing
            // until the next ErrorMessage notification.
            _errorMessage = ControlHelper.GetALabel (string.Empty);

            _errorMessage.TextColor = ControlHelper.GetErrorColor ();
            _addIdentityView.AddSubview (_errorMessage);
            _addIdentityView.AddConstraints (ControlHelper.GetConstraints (_errorMessage, new List<ControlHelper.ConstraintOption> () {
                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.TopBottom,
                    SecondView = btnCancel,
                    Value = 40
                },

                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.MiddleH,
                    SecondView = _addIdentityView,
                    Value = 0
                },

                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Left,
                    SecondView = _addIdentityView,
                    Value = ControlHelper.DefaultMarginH
                },

                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Right,
                    SecondView = _addIdentityView,
                    Value = ControlHelper.DefaultMarginH
                }
            }));

            // The new spinner replaces _busyIndicator and follows IsBusy only from its next
            // change.
            _busyIndicator = ControlHelper.GetAProgressSpinner ();

            _addIdentityView.AddSubview (_busyIndicator);
            _addIdentityView.AddConstraints (ControlHelper.GetConstraints (_busyIndicator, new List<ControlHelper.ConstraintOption> () {
                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.TopBottom,
                    SecondView = _errorMessage,
                    Value = 10
                },

                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.MiddleH,
                    SecondView = _addIdentityView,
                    Value = 0
                },

                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Width,
                    Value = ControlHelper.DefaultBusySize
                },

                new ControlHelper.ConstraintOption () {
                    Constraint = ControlHelper.Constraint.Height,
                    Value = ControlHelper.DefaultBusySize
                }
            }));
        }
    }
}
