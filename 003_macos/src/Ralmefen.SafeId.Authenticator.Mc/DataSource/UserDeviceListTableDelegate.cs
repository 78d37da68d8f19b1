/*
 * Builds the card view for each device row of a table and reports row selection. The constructor
 * supplies the list and callback. GetViewForItem lays out a rounded card with the device name
 * above a message, a menu button on the right, and a badge beside it only for the primary device.
 * ShouldSelectRow hands the row's item to the callback. GetRightView picks which view the two text
 * lines end against. Row numbers index straight into the stored list, so it must match the list
 * behind the table's row count.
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
    public class UserDeviceListTableDelegate : NSTableViewDelegate
    {
        #region Private Variables
        /// <summary>
        /// Indexed directly by the table's row number; a row at or beyond its count would throw.
        /// </summary>
        private List<DeviceItemViewModel> _dataSource;
        /// <summary>
        /// Receives the device item of any row AppKit asks about selecting.
        /// </summary>
        private Action<DeviceItemViewModel> _rowSelectCallback;
        #endregion

        public UserDeviceListTableDelegate(List<DeviceItemViewModel> displayItems, Action<DeviceItemViewModel> rowSelectCallback)
        {
            _dataSource = displayItems;
            _rowSelectCallback = rowSelectCallback;
        }

        #region Override Methods
        /// <summary>
        /// Runs the callback on every query and returns true, so every row stays selectable.
        /// </summary>
        public override bool ShouldSelectRow(NSTableView tableView, nint row)
        {
            _rowSelectCallback(_dataSource[(int)row]);
            return true;
        }

        /// <summary>
        /// Creates a new card with new subviews and constraints on every call; nothing is reused
        /// from the table.
        /// </summary>
        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            //Card background view
            var cardBackgroundView = new NSView();
            // Layer backing must come before the layer color and corner radius are set, since
            // those go through Layer.
            cardBackgroundView.WantsLayer = true;
            cardBackgroundView.Layer.BackgroundColor = NSColorHelper.GetCardBackColor().CGColor;
            cardBackgroundView.Layer.CornerRadius = ControlHelper.DefaultCornerRadius;
            cardBackgroundView.AutoresizingMask = NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable;
            cardBackgroundView.AutoresizesSubviews = true;

            //Menu Button
            var menuButton = new UserDeviceItemButton(_dataSource[(int)row].Id.ToString(), _dataSource[(int)row].IsNotPrimary);
            menuButton.WantsLayer = true;
            menuButton.Layer.BackgroundColor = NSColor.Clear.CGColor;
            menuButton.Bordered = false;
            menuButton.ImageScaling = NSImageScale.ProportionallyDown;
            // Theme id 1 selects the white icon; any other value selects the black one.
            menuButton.Image = new NSImage(AppDelegate.ThemeId == 1 ? "ic_more_white.png" : "ic_more_black.png");
            menuButton.TranslatesAutoresizingMaskIntoConstraints = false;

            // Pins the button 5 points in from the trailing edge, vertically centred, at 30 by 40
            // points.
            var menuButtonTrailing = NSLayoutConstraint.Create(menuButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, cardBackgroundView, NSLayoutAttribute.Trailing, 1, -5);
            var menuButtonCenterY = NSLayoutConstraint.Create(menuButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, cardBackgroundView, NSLayoutAttribute.CenterY, 1, 0);
            var menuButtonWidth  = NSLayoutConstraint.Create(menuButton, NSLayoutAttribute.Width, NSLayoutRelation.Equal, 1, 30);
            var menuButtonHeight  = NSLayoutConstraint.Create(menuButton, NSLayoutAttribute.Height, NSLayoutRelation.Equal, 1, 40);

            cardBackgroundView.AddSubview(menuButton);
            cardBackgroundView.AddConstraints(new[] { menuButtonTrailing, menuButtonCenterY, menuButtonWidth, menuButtonHeight });

            //Primary img
            NSImageView primaryImageView = null;

            // The badge appears only when IsNotPrimary is false; otherwise primaryImageView stays
            // null and GetRightView falls back to the menu button.
            if(!_dataSource[(int)row].IsNotPrimary)
            {
                primaryImageView = new NSImageView();
                primaryImageView.SetBoundsSize(new CoreGraphics.CGSize(35, 35));
                primaryImageView.TranslatesAutoresizingMaskIntoConstraints = false;
                primaryImageView.ImageScaling = NSImageScale.ProportionallyDown;
                cardBackgroundView.AddSubview(primaryImageView);

                // The badge sits 5 points left of the menu button, centred, at 25 by 25.
                cardBackgroundView.AddConstraint(NSLayoutConstraint.Create(primaryImageView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, menuButton, NSLayoutAttribute.Leading, 1, -5));
                cardBackgroundView.AddConstraint(NSLayoutConstraint.Create(primaryImageView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, cardBackgroundView, NSLayoutAttribute.CenterY, 1, 0));
                cardBackgroundView.AddConstraint(NSLayoutConstraint.Create(primaryImageView, NSLayoutAttribute.Width, NSLayoutRelation.Equal, 1, 25));
                cardBackgroundView.AddConstraint(NSLayoutConstraint.Create(primaryImageView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, 1, 25));
                
                // Shows the returned image at once; a non-null image from the callback replaces it
                // later on the main queue.
                primaryImageView.Image = ImageHelper.GetImageForName("ic_set_primary_white", null, (image) =>
                {
                    if (image != null)
                    {
                        CoreFoundation.DispatchQueue.MainQueue.DispatchAsync(() =>
                        {
                            primaryImageView.Image = image;
                        });
                    }
                });
            }

            //Card title
            var tokenName = new NSTextField();
            tokenName.DrawsBackground = false;
            tokenName.Editable = false;
            tokenName.Bordered = false;
            tokenName.StringValue =  _dataSource[(int)row].DeviceName;
            tokenName.TranslatesAutoresizingMaskIntoConstraints = false;

            var titleLeft = NSLayoutConstraint.Create(tokenName, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, cardBackgroundView, NSLayoutAttribute.Leading, 1, 5);
            // Pinned 5 points below the card's top with a height of 18, so the title spans from 5
            // to 23 points down.
            var titleTop= NSLayoutConstraint.Create(tokenName, NSLayoutAttribute.Top, NSLayoutRelation.Equal, cardBackgroundView, NSLayoutAttribute.Top, 1, 5);
            // Ends 5 points short of the badge when there is one, otherwise of the menu button.
            var titleRight = NSLayoutConstraint.Create(tokenName, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, GetRightView(menuButton, primaryImageView), NSLayoutAttribute.Leading, 1, -5);
            var titleHeight = NSLayoutConstraint.Create(tokenName, NSLayoutAttribute.Height, NSLayoutRelation.Equal, 1, 18);
            cardBackgroundView.AddSubview(tokenName);

            //Subtitle
            var tokenCode = new NSTextField();
            tokenCode.DrawsBackground = false;
            tokenCode.Editable = false;
            tokenCode.Bordered = false;
            tokenCode.StringValue =  _dataSource[(int)row].DeviceMessage;;
            tokenCode.TranslatesAutoresizingMaskIntoConstraints = false;

            var codeLeft = NSLayoutConstraint.Create(tokenCode, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, cardBackgroundView, NSLayoutAttribute.Leading, 1, 5);
            // Starts 5 points below the title's bottom with a height of 18, so it spans from 28 to
            // 46 points below the card's top.
            var codeTop= NSLayoutConstraint.Create(tokenCode, NSLayoutAttribute.Top, NSLayoutRelation.Equal, tokenName, NSLayoutAttribute.Bottom, 1, 5);
            var codeRight = NSLayoutConstraint.Create(tokenCode, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, GetRightView(menuButton, primaryImageView), NSLayoutAttribute.Leading, 1, -5);

            var codeHeight = NSLayoutConstraint.Create(tokenCode, NSLayoutAttribute.Height, NSLayoutRelation.Equal, 1, 18);
            cardBackgroundView.AddSubview(tokenCode);

            // All eight text constraints are added together once both fields are subviews, because
            // each one references views inside the card.
            cardBackgroundView.AddConstraints(new[] { titleLeft, titleTop, titleRight, titleHeight, codeLeft, codeTop, codeRight, codeHeight });
            return cardBackgroundView;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Returns the badge when one exists and the menu button when imageView is null, so the
        /// text always has a neighbour to end against.
        /// </summary>
        private NSView GetRightView(NSView menuButton, NSView imageView)
        {
            if(imageView == null)
                return menuButton;

            return imageView;
        }
        #endregion
    }
}
