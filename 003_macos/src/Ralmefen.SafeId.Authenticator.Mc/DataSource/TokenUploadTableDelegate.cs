/*
 * Builds the card view for each token row of a table and reports row selection. The constructor
 * stores the list and a callback. AppKit then calls GetViewForItem for each row, which lays out a
 * rounded card with Auto Layout: the chain runs right to left from a menu button, through the icon
 * and an optional business badge, to two lines of text. ShouldSelectRow passes the row's item to
 * the callback. Row numbers from the table index straight into the stored list, so that list must
 * hold the same items, in the same order, as the list the table's data source counts.
 */
using System;
using System.Collections.Generic;
using Ralmefen.SafeId.Authenticator.Mc.Custom;
using Ralmefen.SafeId.Authenticator.Mc.Helpers;
using Foundation;
using AppKit;
using Ralmefen.SafeId.Base.ItemViewModels;

namespace Ralmefen.SafeId.Authenticator.Mc.DataSource
{
    public class TokenUploadTableDelegate : NSTableViewDelegate
    {
        #region Private Variables
        /// <summary>
        /// Indexed by the table's row number in both overrides, so a row at or beyond its count
        /// would throw.
        /// </summary>
        private List<TokenSyncItemViewModel> _dataSource;
        /// <summary>
        /// Invoked with a row's item each time AppKit asks whether that row may be selected.
        /// </summary>
        private Action<TokenSyncItemViewModel> _rowSelectCallback;
        #endregion

        public TokenUploadTableDelegate(List<TokenSyncItemViewModel> displayItems, Action<TokenSyncItemViewModel> rowSelectCallback)
        {
            _dataSource = displayItems;
            _rowSelectCallback = rowSelectCallback;
        }

        #region Override Methods
        /// <summary>
        /// Runs the callback on every query and then returns true, so no row is ever refused.
        /// </summary>
        public override bool ShouldSelectRow(NSTableView tableView, nint row)
        {
            _rowSelectCallback(_dataSource[(int)row]);
            return true;
        }

        /// <summary>
        /// Builds a new card on every call instead of reusing a view from the table, so each row's
        /// subviews and constraints are created afresh. Images arrive through callbacks that may
        /// fire after this method has returned.
        /// </summary>
        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            //Card background view
            var cardBackgroundView = new NSView();
            // Layer backing is turned on first because the next lines set the layer's color and
            // corner radius, which need Layer to exist.
            cardBackgroundView.WantsLayer = true;
            cardBackgroundView.Layer.BackgroundColor = NSColorHelper.GetCardBackColor().CGColor;
            cardBackgroundView.Layer.CornerRadius = ControlHelper.DefaultCornerRadius;
            // Lets the card follow the cell's size; the subviews inside it are placed by
            // constraints instead.
            cardBackgroundView.AutoresizingMask = NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable;
            cardBackgroundView.AutoresizesSubviews = true;

            //Menu Button
            var menuButton = new TokenUploadItemButton(_dataSource[(int)row]);
            menuButton.WantsLayer = true;
            menuButton.Layer.BackgroundColor = NSColor.Clear.CGColor;
            menuButton.Bordered = false;
            menuButton.ImageScaling = NSImageScale.ProportionallyDown;
            // Theme id 1 picks the white icon; any other value picks the black one.
            menuButton.Image = new NSImage(AppDelegate.ThemeId == 1 ? "ic_more_white.png" : "ic_more_black.png");
            // Turned off so that the constraints below, not an autoresizing mask, place the
            // button.
            menuButton.TranslatesAutoresizingMaskIntoConstraints = false;

            // Pins the button 5 points in from the card's trailing edge, vertically centred, at 30
            // by 40 points; every other right-hand view chains leftward from it.
            var menuButtonTrailing = NSLayoutConstraint.Create(menuButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, cardBackgroundView, NSLayoutAttribute.Trailing, 1, -5);
            var menuButtonCenterY = NSLayoutConstraint.Create(menuButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, cardBackgroundView, NSLayoutAttribute.CenterY, 1, 0);
            var menuButtonWidth  = NSLayoutConstraint.Create(menuButton, NSLayoutAttribute.Width, NSLayoutRelation.Equal, 1, 30);
            var menuButtonHeight  = NSLayoutConstraint.Create(menuButton, NSLayoutAttribute.Height, NSLayoutRelation.Equal, 1, 40);

            cardBackgroundView.AddSubview(menuButton);
            cardBackgroundView.AddConstraints(new[] { menuButtonTrailing, menuButtonCenterY, menuButtonWidth, menuButtonHeight });

            //Icon image
            var imageView = new NSImageView();
            imageView.SetBoundsSize(new CoreGraphics.CGSize(35, 35));
            imageView.TranslatesAutoresizingMaskIntoConstraints = false;
            imageView.ImageScaling = NSImageScale.ProportionallyUpOrDown;
            // The icon sits 5 points left of the menu button and is 55 wide by 35 high. These
            // constraints are only added later, together with the title's, but the view becomes a
            // subview just below, so the badge can already anchor to it.
            var imageTrailing = NSLayoutConstraint.Create(imageView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, menuButton, NSLayoutAttribute.Leading, 1, -5);
            var imageCenterY = NSLayoutConstraint.Create(imageView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, cardBackgroundView, NSLayoutAttribute.CenterY, 1, 0);
            var imageWidth = NSLayoutConstraint.Create(imageView, NSLayoutAttribute.Width, NSLayoutRelation.Equal, 1, 55);
            var imageHeight = NSLayoutConstraint.Create(imageView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, 1, 35);

            cardBackgroundView.AddSubview(imageView);
            
            //Business account accessories
            NSImageView  businessImageView = null;

            // Only business accounts get the extra badge; otherwise businessImageView stays null
            // and both text lines end against the icon.
            if(_dataSource[(int)row].IsBusinessAccount)
            {
                businessImageView = new NSImageView();
                businessImageView.SetBoundsSize(new CoreGraphics.CGSize(35, 35));
                businessImageView.TranslatesAutoresizingMaskIntoConstraints = false;
                businessImageView.ImageScaling = NSImageScale.ProportionallyDown;
                cardBackgroundView.AddSubview(businessImageView);

                // The badge sits 5 points left of the icon, vertically centred, at 35 by 35.
                cardBackgroundView.AddConstraint(NSLayoutConstraint.Create(businessImageView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, imageView, NSLayoutAttribute.Leading, 1, -5));
                cardBackgroundView.AddConstraint(NSLayoutConstraint.Create(businessImageView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, cardBackgroundView, NSLayoutAttribute.CenterY, 1, 0));
                cardBackgroundView.AddConstraint(NSLayoutConstraint.Create(businessImageView, NSLayoutAttribute.Width, NSLayoutRelation.Equal, 1, 35));
                cardBackgroundView.AddConstraint(NSLayoutConstraint.Create(businessImageView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, 1, 35));
                
                // The returned image is shown at once; if the callback later delivers a non-null
                // image, it replaces the first one on the main queue, where AppKit views must be
                // updated.
                businessImageView.Image = ImageHelper.GetImageForName("ic_business_red", null, (image) =>
                {
                    if (image != null)
                    {
                        CoreFoundation.DispatchQueue.MainQueue.DispatchAsync(() =>
                        {
                            businessImageView.Image = image;
                        });
                    }
                });
            }

            //Card title
            var tokenName = new NSTextField();
            tokenName.DrawsBackground = false;
            tokenName.Editable = false;
            tokenName.Bordered = false;
            // A null account name shows as empty text.
            tokenName.StringValue = _dataSource[(int)row].TokenModel.AccountName ?? string.Empty;
            tokenName.TranslatesAutoresizingMaskIntoConstraints = false;

            var titleLeft = NSLayoutConstraint.Create(tokenName, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, cardBackgroundView, NSLayoutAttribute.Leading, 1, 5);
            // The bottom edge is 5 points below the card's vertical centre and the height is 18,
            // so the title spans from 13 points above the centre to 5 below it.
            var titleBottom= NSLayoutConstraint.Create(tokenName, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, cardBackgroundView, NSLayoutAttribute.CenterY, 1, 5);
            // The trailing edge stops 5 points short of the leftmost right-hand view: the badge
            // when present, else the icon.
            var titleRight = NSLayoutConstraint.Create(tokenName, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, businessImageView == null ? imageView : businessImageView, NSLayoutAttribute.Leading, 1, -5);
            var titleHeight = NSLayoutConstraint.Create(tokenName, NSLayoutAttribute.Height, NSLayoutRelation.Equal, 1, 18);
            cardBackgroundView.AddSubview(tokenName);

            // The icon's constraints go in here in one batch with the title's, after both views
            // are already subviews of the card.
            cardBackgroundView.AddConstraints(new[] { titleLeft, titleBottom, titleRight, titleHeight, imageTrailing, imageCenterY, imageWidth, imageHeight });

            //Subtitle
            var tokenCode = new NSTextField();
            tokenCode.DrawsBackground = false;
            tokenCode.Editable = false;
            tokenCode.Bordered = false;
            // A null issuer shows as empty text.
            tokenCode.StringValue = _dataSource[(int)row].TokenModel.Issuer ?? string.Empty;;
            tokenCode.TranslatesAutoresizingMaskIntoConstraints = false;

            var codeLeft = NSLayoutConstraint.Create(tokenCode, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, cardBackgroundView, NSLayoutAttribute.Leading, 1, 5);
            // The top edge is 3 points below the centre and the height is 18, so the subtitle
            // spans from 3 to 21 points below the centre.
            var codeTop= NSLayoutConstraint.Create(tokenCode, NSLayoutAttribute.Top, NSLayoutRelation.Equal, cardBackgroundView, NSLayoutAttribute.CenterY, 1, 3);
            var codeRight = NSLayoutConstraint.Create(tokenCode, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, businessImageView == null ? imageView : businessImageView, NSLayoutAttribute.Leading, 1, -5);

            var codeHeight = NSLayoutConstraint.Create(tokenCode, NSLayoutAttribute.Height, NSLayoutRelation.Equal, 1, 18);
            cardBackgroundView.AddSubview(tokenCode);

            cardBackgroundView.AddConstraints(new[] { codeLeft, codeTop, codeRight, codeHeight });

            //Set image
            imageView.Image = ImageHelper.GetPlatformImageForName(_dataSource[(int)row].Icon, null, (image) =>
            {
                if (image != null)
                {
                    CoreFoundation.DispatchQueue.MainQueue.DispatchAsync(() =>
                    {
                        imageView.Image = image;
                    });
                }
            });
            return cardBackgroundView;
        }
        #endregion
    }
}
