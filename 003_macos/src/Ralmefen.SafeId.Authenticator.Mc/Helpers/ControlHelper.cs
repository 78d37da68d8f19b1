/*
 * Builds AppKit controls ready for Auto Layout and turns short layout descriptions into
 * constraints. Each factory creates a new control, gives it a fixed look (red or gray rounded
 * buttons, borderless labels, rounded bezeled text fields) and turns off
 * TranslatesAutoresizingMaskIntoConstraints. Because of that, a control has no position or size
 * until the caller adds constraints. GetConstraints can supply those: it maps a list of
 * ConstraintOption entries to NSLayoutConstraint objects for one view, and the caller must then
 * add or activate them. The integer constants hold shared sizes and the float constants hold label
 * font sizes.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using CoreFoundation;
using Ralmefen.SafeId.Authenticator.Mc.Views;
using Ralmefen.SafeId.Base.Helpers;

namespace Ralmefen.SafeId.Authenticator.Mc.Helpers
{
    public static class ControlHelper
    {
        /// <summary>
        /// Integer sizes in points that callers can pass to the factories or use as
        /// ConstraintOption.Value, for example a Width option of DefaultButtonWidth (250).
        /// </summary>
        public const int DefaultCornerRadius = 5;
        public const int DefaultLogoSize = 100;
        public const int DefaultMarginH = 20;
        public const int DefaultButtonWidth = 250;
        public const int DefaultButtonHeight = 24;
        public const int DefaultBusySize = 16;
        public const int DefaultLabelHeight = 16;
        public const int DefaultEditTextHeight = 21;
        /// <summary>
        /// Font sizes for GetALabel. LabelMedium (13) is its default fontSize.
        /// </summary>
        public const float LabelLarge = 17.0f;
        public const float LabelMedium = 13.0f;
        public const float LabelSmall = 11.0f;

        /// <summary>
        /// Returns a new color on every call, built from 0–255 channel values 244, 67, 54.
        /// </summary>
        public static NSColor GetErrorColor()
        {
            return NSColor.FromRgb(244, 67, 54);
        }

        /// <summary>
        /// w and h only set the bounds size. No size constraint is added, and the autoresizing mask
        /// is off, so the size the view is laid out at comes from constraints the caller adds.
        /// </summary>
        public static NSImageView GetAnImage(int w, int h, string imagePath = null, bool platformIndependant = false)
        {
            var imageView = new NSImageView();
            imageView.SetBoundsSize(new CGSize(w, h));
            imageView.TranslatesAutoresizingMaskIntoConstraints = false;
            imageView.ImageScaling = NSImageScale.ProportionallyUpOrDown;

            // A null or empty path returns an image view with no image.
            if (!string.IsNullOrEmpty(imagePath)) {
                // platformIndependant picks the loader: true calls GetImageForName, false calls
                // GetPlatformImageForName. Whatever the helper returns right away is shown at
                // once. The callback can replace it later, and a null image in the callback leaves
                // the current image as it is.
                imageView.Image = platformIndependant ? ImageHelper.GetImageForName(imagePath, null,
                    image => {
                        if (image != null)
                            DispatchQueue.MainQueue.DispatchAsync(() => 
                            { 
                                imageView.Image = image;
                            });

                    }, null) : ImageHelper.GetPlatformImageForName(imagePath, null,
                    image => {
                        if (image != null)
                            DispatchQueue.MainQueue.DispatchAsync(() =>
                            {
                                imageView.Image = image;
                            });

                    }, null);
            }
            
            return imageView;
        }

        /// <summary>
        /// isNegative false gives a red (198, 40, 40) background and true gives a gray (117, 117,
        /// 117) one, with white content on a corner radius of 8.
        /// </summary>
        public static NSButton GetAButton(string title,bool isNegative = false)
        {
            var button = new NSButton();
            button.SetButtonType(NSButtonType.MomentaryPushIn);
            // WantsLayer must be set first: it gives the button the backing layer that the next
            // two lines write to. Without it, Layer may be null and those lines would throw.
            button.WantsLayer = true;
            button.Layer.BackgroundColor = isNegative ? NSColor.FromRgb(117, 117, 117).CGColor : NSColor.FromRgb(198, 40, 40).CGColor;
            button.Layer.CornerRadius = 8;
            button.Title = title;
            // The alternate title is the same as the title, so the text does not change while the
            // button is pressed.
            button.AlternateTitle = title;
            // With the border off, no bezel is drawn and the layer's background color shows as the
            // button face.
            button.Bordered = false;
            button.ContentTintColor = NSColor.White;
            button.TranslatesAutoresizingMaskIntoConstraints = false;

            return button;
        }

        /// <summary>
        /// Gives an existing button the same look as GetAButton, but leaves its title, button type
        /// and constraint flag unchanged. Keep these colors and the radius in step with GetAButton
        /// when either one changes.
        /// </summary>
        public static void UpdateButtonStyle(NSButton button, bool isNegative = false)
        {
            button.WantsLayer = true;
            button.Layer.BackgroundColor = isNegative ? NSColor.FromRgb(117, 117, 117).CGColor : NSColor.FromRgb(198, 40, 40).CGColor;
            button.Layer.CornerRadius = 8;
            button.Bordered = false;
            button.ContentTintColor = NSColor.White;
        }

        /// <summary>
        /// No image is set here; the caller assigns Image. ProportionallyDown shrinks a large image
        /// to fit but never enlarges a small one, and the clear layer background hides the button
        /// face.
        /// </summary>
        public static NSButton GetAnImageButton(string title)
        {
            var button = new NSButton();
            button.WantsLayer = true;
            button.Title = title;
            button.Layer.BackgroundColor = NSColor.Clear.CGColor;
            button.Bordered = false;
            button.ImageScaling = NSImageScale.ProportionallyDown;
            button.TranslatesAutoresizingMaskIntoConstraints = false;

            return button;
        }

        /// <summary>
        /// Returns a hidden, indeterminate spinning indicator. The caller must set Hidden to false
        /// and start the animation to show activity.
        /// </summary>
        public static NSProgressIndicator GetAProgressSpinner()
        {
            var progress = new NSProgressIndicator
            {
                Style = NSProgressIndicatorStyle.Spinning,
                Indeterminate = true,
                UsesThreadedAnimation = true,
                TranslatesAutoresizingMaskIntoConstraints = false
            };
            // A priority of 250 is the low default, so any stronger size constraint overrides the
            // indicator's own size in both directions.
            progress.SetContentHuggingPriorityForOrientation(250, NSLayoutConstraintOrientation.Horizontal);
            progress.SetContentHuggingPriorityForOrientation(250, NSLayoutConstraintOrientation.Vertical);

            progress.SetContentCompressionResistancePriority(250, NSLayoutConstraintOrientation.Horizontal);
            progress.SetContentCompressionResistancePriority(250, NSLayoutConstraintOrientation.Vertical);

            progress.Hidden = true;

            return progress;
        }

        /// <summary>
        /// Builds a read-only, borderless text field that works as a label. A null title shows as
        /// empty text, and the bold and size flags choose the system font.
        /// </summary>
        public static NSTextField GetALabel(string title, float fontSize = LabelMedium, bool isBold = false, bool wordWrap = true, bool adjuestConentHugging = true, bool centerAlign = true, bool selectable = false, bool textColor = false)
        {
            var label = new NSTextField();

            label.StringValue = title ?? string.Empty;
            label.DrawsBackground = false;
            label.Editable = false;
            label.Selectable = selectable;
            label.Bordered = false;
            label.Font = isBold ? NSFont.BoldSystemFontOfSize(fontSize) : NSFont.SystemFontOfSize(fontSize);

            // When wordWrap is false, the field keeps its default line break mode.
            if (wordWrap)
                label.LineBreakMode = NSLineBreakMode.ByWordWrapping;

            label.Alignment = centerAlign ? NSTextAlignment.Center : NSTextAlignment.Left;
            label.TranslatesAutoresizingMaskIntoConstraints = false;

            // With textColor true, the color comes from the current AppDelegate.ThemeId, read
            // through AppStyles as a hex string. With false, the default text color stays.
            if (textColor)
                label.TextColor = NSColorHelper.FromHex(AppStyles.GetAppTextColor(AppDelegate.ThemeId));

            // With this flag false, the label keeps its default hugging and compression
            // priorities, which can stop it from stretching or shrinking under constraints.
            if (adjuestConentHugging)
            {
                label.SetContentHuggingPriorityForOrientation(250, NSLayoutConstraintOrientation.Horizontal);
                label.SetContentHuggingPriorityForOrientation(250, NSLayoutConstraintOrientation.Vertical);
                label.SetContentCompressionResistancePriority(250, NSLayoutConstraintOrientation.Horizontal);
                label.SetContentCompressionResistancePriority(250, NSLayoutConstraintOrientation.Vertical);
            }
            return label;
        }

        public static NSButton GetACheckBox(string title)
        {
            var button = new NSButton();
            button.BezelStyle = default(NSBezelStyle);
            // The Switch button type gives the checkbox look. The title and alternate title match,
            // so the label does not change when the box is checked.
            button.SetButtonType(NSButtonType.Switch);
            button.Title = title;
            button.AlternateTitle = title;
            button.Bordered = false;
            button.TranslatesAutoresizingMaskIntoConstraints = false;

            return button;
        }

        /// <summary>
        /// Builds an editable, rounded, bezeled field. A null value or placeholder becomes an empty
        /// string, and centerAlign false aligns the text left.
        /// </summary>
        public static NSTextField GetATextField(string placeHolder, string value = null, bool centerAlign = true)
        {
            var textField = new NSTextField
            {
                DrawsBackground = false,
                Editable = true
            };

            textField.WantsLayer = true;
            textField.Bezeled = true;
            textField.StringValue = value ?? string.Empty;
            textField.PlaceholderString = placeHolder ?? string.Empty;
            textField.BezelStyle = NSTextFieldBezelStyle.Rounded;
            textField.Alignment = centerAlign ? NSTextAlignment.Center : NSTextAlignment.Left;
            // Low (250) hugging and compression priorities let the width and height constraints
            // set the field's size.
            textField.SetContentHuggingPriorityForOrientation(250, NSLayoutConstraintOrientation.Horizontal);
            textField.SetContentHuggingPriorityForOrientation(250, NSLayoutConstraintOrientation.Vertical);
            textField.SetContentCompressionResistancePriority(250, NSLayoutConstraintOrientation.Horizontal);
            textField.SetContentCompressionResistancePriority(250, NSLayoutConstraintOrientation.Vertical);
            textField.TranslatesAutoresizingMaskIntoConstraints = false;

            return textField;
        }

        /// <summary>
        /// Same setup as GetATextField, but NSSecureTextField masks the typed characters and no
        /// placeholder is set.
        /// </summary>
        public static NSSecureTextField GetASecureTextField(string value = null, bool centerAlign = true)
        {
            var textField = new NSSecureTextField
            {
                DrawsBackground = false,
                Editable = true
            };

            textField.WantsLayer = true;
            textField.Bezeled = true;
            textField.StringValue = value ?? string.Empty;
             textField.BezelStyle = NSTextFieldBezelStyle.Rounded;
            textField.Alignment = centerAlign ? NSTextAlignment.Center : NSTextAlignment.Left;
            textField.SetContentHuggingPriorityForOrientation(250, NSLayoutConstraintOrientation.Horizontal);
            textField.SetContentHuggingPriorityForOrientation(250, NSLayoutConstraintOrientation.Vertical);
            textField.SetContentCompressionResistancePriority(250, NSLayoutConstraintOrientation.Horizontal);
            textField.SetContentCompressionResistancePriority(250, NSLayoutConstraintOrientation.Vertical);
            textField.TranslatesAutoresizingMaskIntoConstraints = false;

            return textField;
        }

        /// <summary>
        /// returnCommand is passed to the ReturnKeyNSSecureTextField constructor, and that type
        /// decides when it runs. enabled false gives a field the user cannot edit. Unlike
        /// GetATextField, the action comes first and there is no placeholder.
        /// </summary>
        public static ReturnKeyNSSecureTextField GetAKeyDownSecureTextField(Action returnCommand,string value = null, bool centerAlign = true, bool enabled = true)
        {
            var textField = new ReturnKeyNSSecureTextField(returnCommand)
            {
                DrawsBackground = false,
                Editable = true,
                WantsLayer = true,
                Bezeled = true,
                Enabled = enabled
            };

            textField.StringValue = value ?? string.Empty;
            textField.BezelStyle = NSTextFieldBezelStyle.Rounded;
            textField.Alignment = centerAlign ? NSTextAlignment.Center : NSTextAlignment.Left;
            textField.SetContentHuggingPriorityForOrientation(250, NSLayoutConstraintOrientation.Horizontal);
            textField.SetContentHuggingPriorityForOrientation(250, NSLayoutConstraintOrientation.Vertical);
            textField.SetContentCompressionResistancePriority(250, NSLayoutConstraintOrientation.Horizontal);
            textField.SetContentCompressionResistancePriority(250, NSLayoutConstraintOrientation.Vertical);
            textField.TranslatesAutoresizingMaskIntoConstraints = false;

            return textField;
        }

        /// <summary>
        /// Same as GetAKeyDownSecureTextField but with plain text and an optional placeholder. Note
        /// the parameter order: the placeholder comes before the value.
        /// </summary>
        public static ReturnKeyNSTextField GetAKeyDownTextField(Action returnCommand, string placeHolder = null, string value = null, bool centerAlign = true, bool enabled = true)
        {
            var textField = new ReturnKeyNSTextField(returnCommand)
            {
                DrawsBackground = false,
                Editable = true,
                WantsLayer = true,
                Bezeled = true,
                Enabled = enabled
            };

            textField.StringValue = value ?? string.Empty;
            textField.PlaceholderString = placeHolder ?? string.Empty; 
            textField.BezelStyle = NSTextFieldBezelStyle.Rounded;
            textField.Alignment = centerAlign ? NSTextAlignment.Center : NSTextAlignment.Left;
            textField.SetContentHuggingPriorityForOrientation(250, NSLayoutConstraintOrientation.Horizontal);
            textField.SetContentHuggingPriorityForOrientation(250, NSLayoutConstraintOrientation.Vertical);
            textField.SetContentCompressionResistancePriority(250, NSLayoutConstraintOrientation.Horizontal);
            textField.SetContentCompressionResistancePriority(250, NSLayoutConstraintOrientation.Vertical);
            textField.TranslatesAutoresizingMaskIntoConstraints = false;

            return textField;
        }

        /// <summary>
        /// One layout rule for GetConstraints. SecondView is the reference view and is not read for
        /// Width and Height. Value is the constant in points.
        /// </summary>
        public class ConstraintOption
        {
            public NSView SecondView { get; set; }
            public Constraint Constraint { get; set; }
            public int Value { get; set; }
        }

        /// <summary>
        /// Each name matches the first view's edge against the second view's edge. For example,
        /// LeftRight places the view's leading edge at the other view's trailing edge, and
        /// TopBottom places its top at the other view's bottom.
        /// </summary>
        public enum Constraint
        {
            Width,
            Height,
            Left,
            Right,
            Top,
            Bottom,
            MiddleH,
            MiddleV,
            LeftRight,
            RightLeft,
            BottomTop,
            TopBottom
        }

        /// <summary>
        /// Adds one constraint per option, in list order, and returns them without adding or
        /// activating any of them. An empty list gives an empty array and a null list throws. All
        /// twelve enum members are handled, so only a value cast from outside the enum adds nothing
        /// and makes the array shorter than the list.
        /// </summary>
        public static NSLayoutConstraint[] GetConstraints(this NSView view, List<ConstraintOption> constraints)
        {
            var rConstraints = new List<NSLayoutConstraint>();
            foreach (var constraint in constraints)
            {
                switch (constraint.Constraint)
                {
                    case Constraint.Width:
                        // This overload has no second item, so Width and Height become fixed
                        // sizes. For example, Value 250 pins the width to 250.
                        rConstraints.Add(NSLayoutConstraint.Create(view, NSLayoutAttribute.Width, NSLayoutRelation.Equal, 1, constraint.Value));
                        break;

                    case Constraint.Height:
                        rConstraints.Add(NSLayoutConstraint.Create(view, NSLayoutAttribute.Height, NSLayoutRelation.Equal, 1, constraint.Value));
                        break;

                    case Constraint.Left:
                        rConstraints.Add(NSLayoutConstraint.Create(view, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, constraint.SecondView, NSLayoutAttribute.Leading, 1, constraint.Value));
                        break;

                    case Constraint.Right:
                        // Only Right negates Value, so a positive Value is an inset. For example,
                        // Value 20 gives view.trailing = second.trailing - 20.
                        rConstraints.Add(NSLayoutConstraint.Create(view, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, constraint.SecondView, NSLayoutAttribute.Trailing, 1, -constraint.Value));
                        break;

                    case Constraint.BottomTop:
                        rConstraints.Add(NSLayoutConstraint.Create(view, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, constraint.SecondView, NSLayoutAttribute.Top, 1, constraint.Value));
                        break;

                    case Constraint.TopBottom:
                        rConstraints.Add(NSLayoutConstraint.Create(view, NSLayoutAttribute.Top, NSLayoutRelation.Equal, constraint.SecondView, NSLayoutAttribute.Bottom, 1, constraint.Value));
                        break;

                    case Constraint.Top:
                        rConstraints.Add(NSLayoutConstraint.Create(view, NSLayoutAttribute.Top, NSLayoutRelation.Equal, constraint.SecondView, NSLayoutAttribute.Top, 1, constraint.Value));
                        break;

                    case Constraint.Bottom:
                        // Value is used as is here. For example, Value 20 puts the view's bottom
                        // 20 below the second view's bottom, so an inset needs a negative Value.
                        rConstraints.Add(NSLayoutConstraint.Create(view, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, constraint.SecondView, NSLayoutAttribute.Bottom, 1, constraint.Value));
                        break;

                    case Constraint.MiddleH:
                        // Value shifts the center. 0 centers the view on the second view, and 10
                        // moves it 10 to the right.
                        rConstraints.Add(NSLayoutConstraint.Create(view, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, constraint.SecondView, NSLayoutAttribute.CenterX, 1, constraint.Value));
                        break;

                    case Constraint.MiddleV:
                        rConstraints.Add(NSLayoutConstraint.Create(view, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, constraint.SecondView, NSLayoutAttribute.CenterY, 1, constraint.Value));
                        break;

                    case Constraint.LeftRight:
                        rConstraints.Add(NSLayoutConstraint.Create(view, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, constraint.SecondView, NSLayoutAttribute.Trailing, 1, constraint.Value));
                        break;

                    case Constraint.RightLeft:
                        rConstraints.Add(NSLayoutConstraint.Create(view, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, constraint.SecondView, NSLayoutAttribute.Leading, 1, constraint.Value));
                        break;
                }
            }

            return rConstraints.ToArray();
        }
    }
}
