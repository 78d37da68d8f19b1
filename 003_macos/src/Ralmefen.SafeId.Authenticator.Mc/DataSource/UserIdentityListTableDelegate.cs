/*
 * Builds the row views of a table that lists identity items, and passes the item of a row the
 * table is about to select to a callback. Each row is a new rounded card: an icon on the left, the
 * identity text beside it, and at the right a menu button, a primary marker or both, depending on
 * the item's flags. GetRightView picks the right-side view that the label must stop before. Both
 * images are first set from ImageHelper's return value and are later replaced on the main queue
 * when its callback delivers a non-null image.
 */
using AppKit;
using CoreFoundation;
using CoreGraphics;
using Ralmefen.SafeId.Authenticator.Mc.Custom;
using Ralmefen.SafeId.Authenticator.Mc.Helpers;
using Ralmefen.SafeId.Base.ItemViewModels;
using Foundation;
using System;
using System.Collections.Generic;

namespace Ralmefen.SafeId.Authenticator.Mc.DataSource
{
    public class UserIdentityListTableDelegate : NSTableViewDelegate
    {
        /// <summary>
        /// Held by reference, not copied, so later changes the caller makes to the list show up
        /// here; every row index the table passes must be valid in it, or the indexing throws.
        /// </summary>
        private List<IdentityItemViewModel> _dataSource;
        private Action<IdentityItemViewModel> _rowSelectCallback;

        public UserIdentityListTableDelegate(List<IdentityItemViewModel> displayItems, Action<IdentityItemViewModel> rowSelectCallback)
        {
            _dataSource = displayItems;
            _rowSelectCallback = rowSelectCallback;
        }

        /// <summary>
        /// Runs when the table asks whether a row may be selected, before the selection changes;
        /// the callback fires on every such request, and the answer is always yes.
        /// </summary>
        public override bool ShouldSelectRow(NSTableView tableView, nint row)
        {
            _rowSelectCallback.Invoke(_dataSource[(int)row]);
            return true;
        }

        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            // A new view tree is built on every call with no reuse, so nothing carries over
            // between rows.
            NSView parentBox = new NSView();
            // The layer must exist before Layer is used; without WantsLayer the Layer property is
            // null and the next line would throw.
            parentBox.WantsLayer = true;
            parentBox.Layer.BackgroundColor = NSColorHelper.GetCardBackColor().CGColor;
            parentBox.Layer.CornerRadius = ControlHelper.DefaultCornerRadius;
            parentBox.AutoresizingMask = (NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable);
            parentBox.AutoresizesSubviews = true;

            NSImageView primaryImageView = null;
            UserIdentityItemButton menuButton = null; 
            // A menu button appears for items that are not primary or that need verification: a
            // primary, verified item gets none, while a primary item that needs verification gets
            // both the button and the marker.
            if(_dataSource[(int)row].IsNotPrimary || _dataSource[(int)row].NeedVerify)
            {
                menuButton = new UserIdentityItemButton(_dataSource[(int)row]);
                menuButton.WantsLayer = true;
                menuButton.Layer.BackgroundColor = NSColor.Clear.CGColor;
                menuButton.Bordered = false;
                menuButton.ImageScaling = NSImageScale.None;
                // ThemeId 1 picks the white icon; any other value picks the black one.
                menuButton.Image = new NSImage(AppDelegate.ThemeId == 1 ? "ic_more_white.png" : "ic_more_black.png" );
                menuButton.TranslatesAutoresizingMaskIntoConstraints = false;

                // Pinned 5 points in from the card's right edge and to its top, with a fixed size
                // of 30 by 40.
                NSLayoutConstraint menuButtonLeft = NSLayoutConstraint.Create(menuButton, NSLayoutAttribute.Right, NSLayoutRelation.Equal, parentBox, NSLayoutAttribute.Right, 1.0f, -5);
                NSLayoutConstraint menuButtonTop = NSLayoutConstraint.Create(menuButton, NSLayoutAttribute.Top, NSLayoutRelation.Equal, parentBox, NSLayoutAttribute.Top, 1.0f, 0);
                NSLayoutConstraint menuButtonWidth = NSLayoutConstraint.Create(menuButton, NSLayoutAttribute.Width, NSLayoutRelation.Equal, 1.0f, 30);
                NSLayoutConstraint menuButtonHeight = NSLayoutConstraint.Create(menuButton, NSLayoutAttribute.Height, NSLayoutRelation.Equal, 1.0f, 40);
                parentBox.AddSubview(menuButton);
                parentBox.AddConstraints(new NSLayoutConstraint[] { menuButtonLeft, menuButtonTop, menuButtonWidth, menuButtonHeight });
            }


            // Only primary items get the marker image.
            if(!_dataSource[(int)row].IsNotPrimary)
            {
                primaryImageView = new NSImageView();
                primaryImageView.TranslatesAutoresizingMaskIntoConstraints = false;
                primaryImageView.ImageScaling = NSImageScale.None;
                parentBox.AddSubview(primaryImageView);

                // The marker sits 5 points left of the menu button when there is one, otherwise 5
                // points in from the card's right edge.
                if(menuButton == null)
                {
                    parentBox.AddConstraint(NSLayoutConstraint.Create(primaryImageView, NSLayoutAttribute.Right, NSLayoutRelation.Equal, parentBox, NSLayoutAttribute.Right, 1.0f, -5));
                } else
                {
                    parentBox.AddConstraint(NSLayoutConstraint.Create(primaryImageView, NSLayoutAttribute.Right, NSLayoutRelation.Equal, menuButton, NSLayoutAttribute.Left, 1.0f, -5));
                }
                parentBox.AddConstraint(NSLayoutConstraint.Create(primaryImageView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, parentBox, NSLayoutAttribute.Top, 1.0f, 0));
                parentBox.AddConstraint(NSLayoutConstraint.Create(primaryImageView, NSLayoutAttribute.Width, NSLayoutRelation.Equal, 1.0f, 25));
                parentBox.AddConstraint(NSLayoutConstraint.Create(primaryImageView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, 1.0f, 25)); 
                
                // The returned image is shown at once; if the callback later yields a non-null
                // image, it replaces the first one on the main queue, where AppKit views are
                // updated. A null image leaves the first one in place.
                primaryImageView.Image = ImageHelper.GetImageForName("ic_set_primary_white", null, image =>
                {
                    if(image != null)
                    {
                        DispatchQueue.MainQueue.DispatchAsync(() => {
                            primaryImageView.Image = image;
                        });
                    }
                });
            }
            


            // Read-only, borderless and with no background of its own, so the card colour shows
            // through.
            NSTextField label = new NSTextField();
            label.DrawsBackground = false;
            label.Editable = false;
            label.Bordered = false;
            label.StringValue = _dataSource[(int)row].Identity;
            label.TranslatesAutoresizingMaskIntoConstraints = false;
            parentBox.AddSubview(label);
            // The 65-point inset clears the icon, which spans 5 to 60 points (a 5-point offset
            // plus 55 of width), leaving a 5-point gap.
            parentBox.AddConstraint(NSLayoutConstraint.Create(label, NSLayoutAttribute.Left, NSLayoutRelation.Equal, parentBox, NSLayoutAttribute.Left, 1.0f, 65));
            parentBox.AddConstraint(NSLayoutConstraint.Create(label, NSLayoutAttribute.Top, NSLayoutRelation.Equal, parentBox, NSLayoutAttribute.Top, 1.0f, 0));

            // The marker is preferred over the button because, when both exist, the marker is the
            // leftmost, so the label always ends 5 points before the first right-side view.
            NSView rightView = GetRightView(menuButton, primaryImageView);
            if(rightView == null)
            {
                parentBox.AddConstraint(NSLayoutConstraint.Create(label, NSLayoutAttribute.Right, NSLayoutRelation.Equal, parentBox, NSLayoutAttribute.Right, 1.0f, -5));
            } else
            {
                parentBox.AddConstraint(NSLayoutConstraint.Create(label, NSLayoutAttribute.Right, NSLayoutRelation.Equal, rightView, NSLayoutAttribute.Left, 1.0f, -5));
            }
            parentBox.AddConstraint(NSLayoutConstraint.Create(label, NSLayoutAttribute.Height, NSLayoutRelation.Equal, 1.0f, 18));

            NSImageView verifiedImageView = new NSImageView();
            verifiedImageView.SetBoundsSize(new CGSize(35, 35));
            verifiedImageView.TranslatesAutoresizingMaskIntoConstraints = false;
            // Scales the icon up or down to fit the 55 by 35 constraints and keeps its aspect
            // ratio.
            verifiedImageView.ImageScaling = NSImageScale.ProportionallyUpOrDown;

            NSLayoutConstraint verifiedImageLeft = NSLayoutConstraint.Create(verifiedImageView, NSLayoutAttribute.Left, NSLayoutRelation.Equal, parentBox, NSLayoutAttribute.Left, 1.0f, 5);
            NSLayoutConstraint verifiedImageTop = NSLayoutConstraint.Create(verifiedImageView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, parentBox, NSLayoutAttribute.Top, 1.0f, 0);
            NSLayoutConstraint verifiedImageWidth = NSLayoutConstraint.Create(verifiedImageView, NSLayoutAttribute.Width, NSLayoutRelation.Equal, 1.0f, 55);
            NSLayoutConstraint verifiedImageHeight = NSLayoutConstraint.Create(verifiedImageView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, 1.0f, 35);
            parentBox.AddSubview(verifiedImageView);
            parentBox.AddConstraints(new NSLayoutConstraint[] { verifiedImageLeft, verifiedImageTop, verifiedImageWidth, verifiedImageHeight });

            verifiedImageView.Image = ImageHelper.GetImageForName(_dataSource[(int)row].Icon, null, image =>
            {
                if(image != null)
                {
                    DispatchQueue.MainQueue.DispatchAsync(() => {
                        verifiedImageView.Image = image;
                    });
                }
            });

            return parentBox;   
        }

        /// <summary>
        /// Returns the image view when there is one, else the menu button, and null only when both
        /// are null.
        /// </summary>
        NSView GetRightView(NSView menuButton, NSView imageView)
        {
            if (imageView != null)
                return imageView;
            else
                return menuButton;
        }
    }
}
