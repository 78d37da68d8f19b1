/*
 * Builds an editor for an account name, an organisation and an issuer. It is a backdrop view
 * holding a rounded card with three labelled text fields, an error label, a busy spinner and Save
 * and Close buttons. The constructor builds all of it through GenerateUI using the three initial
 * values, and AddToView then places the backdrop over a host view. The class holds no edit logic:
 * the caller reads and drives the controls through the exposed properties and hears about button
 * presses through EditPopupActionCallback, which receives "save" or "close". The controls are
 * stacked as a chain, each placed from the one above it, inside a card of fixed height.
 */
using System;
using System.Collections.Generic;

using AppKit;
using Ralmefen.SafeId.Authenticator.Mc.Helpers;
using Ralmefen.SafeId.Base.Services;

namespace Ralmefen.SafeId.Authenticator.Mc.Views
{
    public class TokenEditPopup
    {
        /// <summary>
        /// Backdrop that fills the host; the card and every control live inside it, so removing
        /// this view, exposed as SubView, takes the whole popup away.
        /// </summary>
        private NSView _view;

        /// <summary>
        /// Starts with an empty string; the caller sets its text through ErrorMessage when it wants
        /// a message shown under the fields.
        /// </summary>
        private NSTextField _errorMessage;
        /// <summary>
        /// These three fields hold the user's edits; the caller reads them back through the Txt
        /// properties, typically after a "save" callback.
        /// </summary>
        private NSTextField _txtAcName;
        private NSTextField _txtOrgName;
        private NSTextField _txtIssuer;
        /// <summary>
        /// Created and placed here but never started or stopped by this class; the caller drives it
        /// through BusyIndicator.
        /// </summary>
        private NSProgressIndicator _busyIndicator;
        /// <summary>
        /// The three values go straight into the matching text fields as built by
        /// ControlHelper.GetATextField.
        /// </summary>
        public TokenEditPopup(string acName,string orgName,string issuer)
        {
            _view = new NSView();
            _view.WantsLayer = true;
            // The backdrop gets its own layer fill, separate from the card's window-background
            // color, so the host shows through around the card in whatever way that color allows.
            _view.Layer.BackgroundColor = NSColor.FromRgba(30, 30, 30, 100).CGColor;
            _view.TranslatesAutoresizingMaskIntoConstraints = false;
            _view.SetContentHuggingPriorityForOrientation(250, NSLayoutConstraintOrientation.Vertical);
            _view.SetContentHuggingPriorityForOrientation(250, NSLayoutConstraintOrientation.Horizontal);
            _view.SetContentCompressionResistancePriority(250, NSLayoutConstraintOrientation.Vertical);
            _view.SetContentCompressionResistancePriority(250, NSLayoutConstraintOrientation.Horizontal);
            GenerateUI(acName,orgName,issuer);
        }

        /// <summary>
        /// Each property returns the same control object the popup displays, so changes the caller
        /// makes, such as setting ErrorMessage text, appear on screen directly.
        /// </summary>
        public NSView SubView { get { return _view; } }
        public NSTextField ErrorMessage { get { return _errorMessage; } }
        public NSTextField TxtAccountName { get { return _txtAcName; } }
        public NSTextField TxtOrganizationName { get { return _txtOrgName; } }
        public NSTextField TxtIssuer { get { return _txtIssuer; } }
        public NSProgressIndicator BusyIndicator { get { return _busyIndicator; } }
        /// <summary>
        /// Called with "close" or "save" from the button handlers; if it is left unset, a press
        /// only toggles the button's border.
        /// </summary>
        public Action<string> EditPopupActionCallback { get; set; }

        /// <summary>
        /// Adds the backdrop to the host and pins its top, bottom, left and right to the host with
        /// zero offsets, so it spans the host's full area.
        /// </summary>
        public void AddToView(NSView view)
        {
            view.AddSubview(_view);
            view.AddConstraints(ControlHelper.GetConstraints(_view, new List<ControlHelper.ConstraintOption>()
                {
                     new ControlHelper.ConstraintOption()
                    {
                        Constraint = ControlHelper.Constraint.Top,
                        SecondView=view,
                        Value=0
                    },
                     new ControlHelper.ConstraintOption()
                    {
                        Constraint = ControlHelper.Constraint.Bottom,
                        SecondView=view,
                        Value=0
                    },
                     new ControlHelper.ConstraintOption()
                    {
                        Constraint = ControlHelper.Constraint.Left,
                        SecondView=view,
                        Value=0
                    },
                     new ControlHelper.ConstraintOption()
                    {
                        Constraint = ControlHelper.Constraint.Right,
                        SecondView=view,
                        Value=0
                    }
                })
             );
        }
        /// <summary>
        /// Order matters here: each control is added to body before the constraints that reference
        /// it, and each chained control is built after the control it hangs from, because its
        /// constraints name that control as SecondView.
        /// </summary>
        private void GenerateUI(string acName, string orgName, string issuer)
        {
            // The card: rounded by 8 with the window background color, sized only by the
            // constraints that follow.
            NSView body = new NSView();
            body.WantsLayer = true;
            body.Layer.BackgroundColor = NSColor.WindowBackground.CGColor;
            body.Layer.CornerRadius = 8f;
            body.TranslatesAutoresizingMaskIntoConstraints = false;
            body.SetContentHuggingPriorityForOrientation(250, NSLayoutConstraintOrientation.Vertical);
            body.SetContentHuggingPriorityForOrientation(250, NSLayoutConstraintOrientation.Horizontal);
            body.SetContentCompressionResistancePriority(250, NSLayoutConstraintOrientation.Vertical);
            body.SetContentCompressionResistancePriority(250, NSLayoutConstraintOrientation.Horizontal);
            _view.AddSubview(body);
            // MiddleV with -100 shifts the card off the backdrop's vertical center, Height fixes
            // it at 300, and left and right are 10 from the backdrop. Because the height is fixed,
            // the whole stack of rows and the buttons must fit in 300, so taller rows or bigger
            // gaps can push content into the buttons.
            _view.AddConstraints(ControlHelper.GetConstraints(body, new List<ControlHelper.ConstraintOption>()
            {
                 new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.MiddleV,
                    SecondView=_view,
                    Value=-100
                },
                 new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.Height,
                    Value=300
                },
                 new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.Left,
                    SecondView=_view,
                    Value=10
                },
                 new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.Right,
                    SecondView=_view,
                    Value=10
                }
            }));

            // The label texts come from TextProvider lookups by key; the first row starts 10 below
            // the card's top, with 20 on each side and a fixed DefaultLabelHeight.
            NSTextField lblAcName = ControlHelper.GetALabel(TextProvider.GetValue("account_name"), ControlHelper.LabelMedium, false, true, true, false);
            body.AddSubview(lblAcName);
            body.AddConstraints(ControlHelper.GetConstraints(lblAcName, new List<ControlHelper.ConstraintOption>()
            {
                 new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.Top,
                    SecondView=body,
                    Value=10
                },
                 new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.Height,
                    Value=ControlHelper.DefaultLabelHeight
                },
                 new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.Left,
                    SecondView=body,
                    Value=20
                },
                 new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.Right,
                    SecondView=body,
                    Value=20
                }
            }));

            // Built from the acName passed to the constructor.
            _txtAcName = ControlHelper.GetATextField(null, acName, false);
            body.AddSubview(_txtAcName);
            // Chains below lblAcName through the TopBottom option with a gap of 5; MiddleH plus
            // left and right of 20 keep it centered, spanning the card minus those insets.
            body.AddConstraints(ControlHelper.GetConstraints(_txtAcName, new List<ControlHelper.ConstraintOption>()
            {
                 new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.TopBottom,
                    SecondView=lblAcName,
                    Value=5
                },
                 new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.MiddleH,
                    SecondView=body,
                    Value=0
                },
                 new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.Left,
                    SecondView=body,
                    Value=20
                },
                 new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.Right,
                    SecondView=body,
                    Value=20
                }
            }));


            // Organisation row: label and field, the same pattern as the account row.
            NSTextField lblOrgName = ControlHelper.GetALabel(TextProvider.GetValue("organisation"), ControlHelper.LabelMedium, false, true, true, false);
            body.AddSubview(lblOrgName);
            body.AddConstraints(ControlHelper.GetConstraints(lblOrgName, new List<ControlHelper.ConstraintOption>()
            {
                 new ControlHelper.ConstraintOption()
                {
                    // A gap of 10 separates one label and field group from the next, while a gap
                    // of 5 keeps each label close to its own field.
                    Constraint = ControlHelper.Constraint.TopBottom,
                    SecondView=_txtAcName,
                    Value=10
                },
                 new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.Height,
                    Value=ControlHelper.DefaultLabelHeight
                },
                 new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.Left,
                    SecondView=body,
                    Value=20
                },
                 new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.Right,
                    SecondView=body,
                    Value=20
                }
            }));

            // Built from the orgName passed to the constructor and positioned like the account
            // field, 5 below its label.
            _txtOrgName = ControlHelper.GetATextField(null, orgName, false);
            body.AddSubview(_txtOrgName);
            body.AddConstraints(ControlHelper.GetConstraints(_txtOrgName, new List<ControlHelper.ConstraintOption>()
            {
                 new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.TopBottom,
                    SecondView=lblOrgName,
                    Value=5
                },
                 new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.MiddleH,
                    SecondView=body,
                    Value=0
                },
                 new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.Left,
                    SecondView=body,
                    Value=20
                },
                 new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.Right,
                    SecondView=body,
                    Value=20
                }
            }));

            // Issuer row: the same pattern again, chained off the organisation field.
            NSTextField lblIssuer = ControlHelper.GetALabel(TextProvider.GetValue("issuer"), ControlHelper.LabelMedium, false, true, true, false);
            body.AddSubview(lblIssuer);
            body.AddConstraints(ControlHelper.GetConstraints(lblIssuer, new List<ControlHelper.ConstraintOption>()
            {
                 new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.TopBottom,
                    SecondView=_txtOrgName,
                    Value=10
                },
                 new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.Height,
                    Value=ControlHelper.DefaultLabelHeight
                },
                 new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.Left,
                    SecondView=body,
                    Value=20
                },
                 new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.Right,
                    SecondView=body,
                    Value=20
                }
            }));

            // Built from the issuer passed to the constructor; the error label below it is
            // anchored to this field, so moving or removing it means re-anchoring _errorMessage.
            _txtIssuer = ControlHelper.GetATextField(null, issuer, false);
            body.AddSubview(_txtIssuer);
            body.AddConstraints(ControlHelper.GetConstraints(_txtIssuer, new List<ControlHelper.ConstraintOption>()
            {
                 new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.TopBottom,
                    SecondView=lblIssuer,
                    Value=5
                },
                 new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.MiddleH,
                    SecondView=body,
                    Value=0
                },
                 new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.Left,
                    SecondView=body,
                    Value=20
                },
                 new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.Right,
                    SecondView=body,
                    Value=20
                }
            }));

            // Differs from the row labels in its last ControlHelper.GetALabel argument and in its
            // error text color; it has no height option, unlike the row labels.
            _errorMessage = ControlHelper.GetALabel(string.Empty, ControlHelper.LabelMedium, false, true, true, true);
            _errorMessage.TextColor = ControlHelper.GetErrorColor();
            body.AddSubview(_errorMessage);
            body.AddConstraints(ControlHelper.GetConstraints(_errorMessage, new List<ControlHelper.ConstraintOption>()
            {
                  new ControlHelper.ConstraintOption()
                {
                    // The larger gap of 40 below the issuer field separates the error text from
                    // the input rows.
                    Constraint = ControlHelper.Constraint.TopBottom,
                    SecondView=_txtIssuer,
                    Value=40
                },
                 new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.MiddleH,
                    SecondView=body,
                    Value=0
                },
                 new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.Left,
                    SecondView=body,
                    Value=20
                },
                 new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.Right,
                    SecondView=body,
                    Value=20
                }
            }));

            // Fixed square of DefaultBusySize, centered, 10 below the error label, so it sits
            // between the error text and the buttons.
            _busyIndicator = ControlHelper.GetAProgressSpinner();
            body.AddSubview(_busyIndicator);
            body.AddConstraints(ControlHelper.GetConstraints(_busyIndicator, new List<ControlHelper.ConstraintOption>()
            {
                 new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.TopBottom,
                    SecondView=_errorMessage,
                    Value=10
                },
                 new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.MiddleH,
                    SecondView=body,
                    Value=0
                },
                new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.Width,
                    Value=ControlHelper.DefaultBusySize
                },
                 new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.Height,
                    Value=ControlHelper.DefaultBusySize
                }
            }));

            // Close is anchored to the card's bottom-right corner, with right 20 and bottom -20,
            // at 120 wide and DefaultButtonHeight tall; Save is placed from it.
            var buttonCancel = ControlHelper.GetAButton(TextProvider.GetValue("close"), true);
            // The callback runs first, then Bordered is set true and then false, so the button
            // always ends up borderless whatever the callback did to it.
            buttonCancel.Activated += (s, e) =>
            {
                EditPopupActionCallback?.Invoke("close");
                (s as NSButton).Bordered = true;
                (s as NSButton).Bordered = false;
            };
            body.AddSubview(buttonCancel);
            body.AddConstraints(ControlHelper.GetConstraints(buttonCancel, new List<ControlHelper.ConstraintOption>()
            {
                 new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.Right,
                    SecondView=body,
                    Value=20
                },
                 new ControlHelper.ConstraintOption()
                 {
                    Constraint = ControlHelper.Constraint.Bottom,
                    SecondView=body,
                    Value=-20
                 },
                 new ControlHelper.ConstraintOption()
                 {
                    Constraint = ControlHelper.Constraint.Width,
                    Value=120
                 },
                 new ControlHelper.ConstraintOption()
                 {
                    Constraint = ControlHelper.Constraint.Height,
                    Value=ControlHelper.DefaultButtonHeight
                 }
            }));

            // The second GetAButton argument is false here and true for Close; apart from that,
            // Save is built and sized the same way.
            var buttonSave = ControlHelper.GetAButton(TextProvider.GetValue("save"), false);
            // Same sequence as Close: the "save" callback runs before the border toggle.
            buttonSave.Activated += (s, e) =>
            {
                EditPopupActionCallback?.Invoke("save");
                (s as NSButton).Bordered = true;
                (s as NSButton).Bordered = false;
            };
            body.AddSubview(buttonSave);
            // RightLeft with SecondView buttonCancel and -20 places Save from Close's left edge
            // with a gap of 20, on the same bottom line and at the same size.
            body.AddConstraints(ControlHelper.GetConstraints(buttonSave, new List<ControlHelper.ConstraintOption>()
            {
                 new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.RightLeft,
                    SecondView=buttonCancel,
                    Value=-20
                },
                 new ControlHelper.ConstraintOption()
                 {
                    Constraint = ControlHelper.Constraint.Bottom,
                    SecondView=body,
                    Value=-20
                 },
                 new ControlHelper.ConstraintOption()
                 {
                    Constraint = ControlHelper.Constraint.Width,
                    Value=120
                 },
                 new ControlHelper.ConstraintOption()
                 {
                    Constraint = ControlHelper.Constraint.Height,
                    Value=ControlHelper.DefaultButtonHeight
                 }
            }));
        }
    }
}
