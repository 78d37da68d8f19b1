/*
 * Builds the view for each row of the token list. A card-colored row gets an app icon or letter
 * avatar on the left, a more button on the right built from the token Id, and a progress control
 * filling the space between them. Rows index into the collection given to the constructor. The
 * progress control receives the whole display item, not just the token. Icon images can arrive
 * through a callback and are then applied on the main queue.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using AppKit;
using CoreFoundation;
using CoreGraphics;
using Ralmefen.SafeId.Authenticator.Mc.Custom;
using Ralmefen.SafeId.Authenticator.Mc.Helpers;
using Ralmefen.SafeId.Base.ItemViewModels;
using Ralmefen.SafeId.Base.Models;
using SkiaSharp;

namespace Ralmefen.SafeId.Authenticator.Mc.DataSource
{
    public class TokenListViewTableDelegate : NSTableViewDelegate
    {
        /// <summary>
        /// This is the same collection reference that was passed in, so changes made elsewhere are
        /// seen here, and row must be less than its count.
        /// </summary>
        private ObservableCollection<TokenDisplayItem> _dataSource;
        public TokenListViewTableDelegate(ObservableCollection<TokenDisplayItem> displayItems)
        {
            _dataSource = displayItems;
        }
        /// <summary>
        /// A new view is built on every call, with no reuse, so every constraint below is created
        /// again for each row request.
        /// </summary>
        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        { 
            // The row view resizes with its superview in both directions and carries the card
            // background color.
            var selectedView = new NSView
            {
                WantsLayer = true,
                Layer = { BackgroundColor = NSColorHelper.GetCardBackColor().CGColor },
                AutoresizingMask = NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable,
                AutoresizesSubviews = true
            };
            var token = _dataSource[(int) row].Token;
            // Rows without a token show only the empty colored row.
            if (token == null)
            {
                return selectedView;
            }

            if (!string.IsNullOrEmpty(token.Appicon))
            {
                var imageView = new NSImageView();
                imageView.SetBoundsSize(new CGSize(50, 50));
                imageView.TranslatesAutoresizingMaskIntoConstraints = false;
                // Image loading works as in the grid: an image is returned now, and a later
                // non-null image is set on the main queue. The second argument is the token Id
                // plus -ic.
                imageView.Image = ImageHelper.GetImageForName(token.Appicon, $"{token.Id}-ic", image =>
                {
                    if (image != null)
                    {
                        DispatchQueue.MainQueue.DispatchAsync(() => { imageView.Image = image; });
                    }
                });

                // The icon is 50x50, 5 points from the leading edge and vertically centered, so it
                // spans 5 to 55 horizontally.
                var imageViewLeftConstraint = NSLayoutConstraint.Create(imageView, NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal, selectedView, NSLayoutAttribute.Leading, 1, 5);
                var imageViewTopConstraint = NSLayoutConstraint.Create(imageView, NSLayoutAttribute.CenterY,
                    NSLayoutRelation.Equal, selectedView, NSLayoutAttribute.CenterY, 1, 0);
                var imageViewWidthConstraint = NSLayoutConstraint.Create(imageView, NSLayoutAttribute.Width,
                    NSLayoutRelation.Equal, 1, (nfloat) 50.0);
                var imageViewHeightConstraint = NSLayoutConstraint.Create(imageView, NSLayoutAttribute.Height,
                    NSLayoutRelation.Equal, 1, (nfloat) 50.0);
                // Each subview has TranslatesAutoresizingMaskIntoConstraints set to false first,
                // so only these explicit constraints position it.
                selectedView.AddSubview(imageView);
                selectedView.AddConstraints(new[]
                    {imageViewLeftConstraint, imageViewTopConstraint, imageViewWidthConstraint, imageViewHeightConstraint});
            }
            else
            {
                var backgroundView = new NSView();
                backgroundView.SetBoundsSize(new CGSize(50, 50));
                backgroundView.WantsLayer = true;
                // A radius of 25 is half of 50, which makes a circle in the token's hex background
                // color.
                backgroundView.Layer.CornerRadius = 25;
                backgroundView.TranslatesAutoresizingMaskIntoConstraints = false;
                backgroundView.Layer.BackgroundColor = NSColorHelper.FromHex(token.BackgroundColor).CGColor;
                var backgroundViewLeftConstraint = NSLayoutConstraint.Create(backgroundView, NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal, selectedView, NSLayoutAttribute.Leading, 1, 5);
                var backgroundViewTopConstraint = NSLayoutConstraint.Create(backgroundView, NSLayoutAttribute.CenterY,
                    NSLayoutRelation.Equal, selectedView, NSLayoutAttribute.CenterY, 1, 0);
                var backgroundViewWidthConstraint = NSLayoutConstraint.Create(backgroundView, NSLayoutAttribute.Width,
                    NSLayoutRelation.Equal, 1, (nfloat) 50.0);
                var backgroundViewHeightConstraint = NSLayoutConstraint.Create(backgroundView, NSLayoutAttribute.Height,
                    NSLayoutRelation.Equal, 1, (nfloat) 50.0);
                selectedView.AddSubview(backgroundView);
                selectedView.AddConstraints(new[]
                    {backgroundViewLeftConstraint, backgroundViewTopConstraint, backgroundViewWidthConstraint, backgroundViewHeightConstraint});

                // This is the upper-cased first character of the account name, or an empty string
                // when the name is null.
                var firstLetter = new NSTextField
                {
                    StringValue = token.AccountName?.FirstOrDefault().ToString().ToUpper() ?? string.Empty,
                    TextColor = NSColorHelper.FromHex(token.TextColor),
                    DrawsBackground = false,
                    Editable = false,
                    Bordered = false,
                    Alignment = NSTextAlignment.Center,
                    Font = NSFont.SystemFontOfSize(24),
                    TranslatesAutoresizingMaskIntoConstraints = false
                };

                var textViewLeftConstraint = NSLayoutConstraint.Create(firstLetter, NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal, selectedView, NSLayoutAttribute.Leading, 1, 5);
                // Centering both the 24-point letter and the 50-point circle on the row's vertical
                // center keeps the letter in the middle of the circle.
                var textViewTopConstraint = NSLayoutConstraint.Create(firstLetter, NSLayoutAttribute.CenterY,
                    NSLayoutRelation.Equal, selectedView, NSLayoutAttribute.CenterY, 1, 0);
                var textViewWidthConstraint = NSLayoutConstraint.Create(firstLetter, NSLayoutAttribute.Width,
                    NSLayoutRelation.Equal, 1, (nfloat) 50.0);
                var textViewHeightConstraint = NSLayoutConstraint.Create(firstLetter, NSLayoutAttribute.Height,
                    NSLayoutRelation.Equal, 1, (nfloat) 24.0);
                selectedView.AddSubview(firstLetter);
                selectedView.AddConstraints(new[]
                    {textViewLeftConstraint, textViewTopConstraint, textViewWidthConstraint, textViewHeightConstraint});
            }

            // ListItemButton is given the token Id as a string.
            var btn = new ListItemButton(token.Id.ToString());
            btn.WantsLayer = true;
            btn.Layer.BackgroundColor = NSColor.Clear.CGColor;
            btn.Bordered = false;
            btn.ImageScaling = NSImageScale.ProportionallyDown;
            // ThemeId 1 picks the white more icon; any other value picks the black one.
            btn.Image = new NSImage(AppDelegate.ThemeId == 1 ? "ic_more_white.png" : "ic_more_black.png");
            btn.TranslatesAutoresizingMaskIntoConstraints = false;
            // The 30x40 button sits 5 points from the trailing edge and is vertically centered.
            var btnRightConstraint = NSLayoutConstraint.Create(btn, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal,
                selectedView, NSLayoutAttribute.Trailing, 1, -5);
            var btnTopConstraint = NSLayoutConstraint.Create(btn, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal,
                selectedView, NSLayoutAttribute.CenterY, 1, 0);
            var btnWidthConstraint =
                NSLayoutConstraint.Create(btn, NSLayoutAttribute.Width, NSLayoutRelation.Equal, 1, (nfloat) 30.0);
            var btnHeightConstraint =
                NSLayoutConstraint.Create(btn, NSLayoutAttribute.Height, NSLayoutRelation.Equal, 1, (nfloat) 40.0);
            selectedView.AddSubview(btn);
            selectedView.AddConstraints(new[] {btnRightConstraint, btnTopConstraint, btnWidthConstraint, btnHeightConstraint});

            var progress = new CircleProgressWithText(true);
            progress.TranslatesAutoresizingMaskIntoConstraints = false;
            // The progress control starts 70 points from the left, which is 15 past the icon's
            // right edge at 55. It ends 5 points before the button and fills the row's full
            // height.
            var progressLeftConstraint = NSLayoutConstraint.Create(progress, NSLayoutAttribute.Left,
                NSLayoutRelation.Equal, selectedView, NSLayoutAttribute.Left, 1, 70);
            var progressRightConstraint = NSLayoutConstraint.Create(progress, NSLayoutAttribute.Trailing,
                NSLayoutRelation.Equal, btn, NSLayoutAttribute.Leading, 1, -5);
            var progressTopConstraint = NSLayoutConstraint.Create(progress, NSLayoutAttribute.Top, NSLayoutRelation.Equal,
                selectedView, NSLayoutAttribute.Top, 1, 0);
            var progressBottomConstraint = NSLayoutConstraint.Create(progress, NSLayoutAttribute.Bottom,
                NSLayoutRelation.Equal, selectedView, NSLayoutAttribute.Bottom, 1, 0);
            selectedView.AddSubview(progress);
            selectedView.AddConstraints(new[]
                {progressLeftConstraint, progressRightConstraint, progressTopConstraint, progressBottomConstraint});

            // This is assigned after the control is placed and constrained, and it gets the
            // display item for this row.
            progress.Token = _dataSource[(int) row];

            return selectedView;
        }
    }
}
