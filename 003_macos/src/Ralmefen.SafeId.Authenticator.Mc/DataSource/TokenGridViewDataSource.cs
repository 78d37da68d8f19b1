/*
 * Supplies the token grid's cards. Each item is a rounded card that holds either the token's app
 * icon or a colored circle with its first letter, with the cleaned account name below. The card
 * view receives the selection callback together with the item's index. TokenList is read by index
 * in GetItem and counted in GetNumberofItems, so both see the same collection. Icon images can
 * arrive through a callback and are then set on the main queue.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using AppKit;
using CoreFoundation;
using CoreGraphics;
using Ralmefen.SafeId.Authenticator.Mc.Custom;
using Ralmefen.SafeId.Authenticator.Mc.Helpers;
using Ralmefen.SafeId.Base.Helpers;
using Ralmefen.SafeId.Base.ItemViewModels;
using Foundation;

namespace Ralmefen.SafeId.Authenticator.Mc.DataSource
{
    public class TokenGridViewDataSource : NSCollectionViewDataSource
    {
        public ObservableCollection<TokenDisplayItem> TokenList { get; set; }
        private Action<int> _itemSelectedCallback;
        public TokenGridViewDataSource(ObservableCollection<TokenDisplayItem> displayItems, Action<int> itemSelectedCallback)
        {
            TokenList = displayItems;
            _itemSelectedCallback = itemSelectedCallback;
        }

        /// <summary>
        /// A fresh item and view are built on every call, with no reuse, so all of the layout below
        /// runs each time the grid asks for an index.
        /// </summary>
        public override NSCollectionViewItem GetItem(NSCollectionView collectionView, NSIndexPath indexPath)
        {
            var cell = new NSCollectionViewItem();
            var view = new GridItemView(_itemSelectedCallback,(int)indexPath.Item);
            view.WantsLayer = true;
            view.Layer.CornerRadius = ControlHelper.DefaultCornerRadius;
            view.Layer.BackgroundColor = NSColorHelper.GetCardBackColor().CGColor;
            cell.View = view;
            var token = TokenList[(int)indexPath.Item].Token;
            // A display item without a token yields a bare card with only the rounded background.
            if (token == null)
            {
                return cell;
            }

            // A non-empty Appicon selects the image branch; otherwise a letter avatar stands in.
            if (!string.IsNullOrEmpty(token.Appicon))
            {
                var imageView = new NSImageView();
                imageView.SetBoundsSize(new CGSize(50, 50));
                imageView.TranslatesAutoresizingMaskIntoConstraints = false;
                // GetImageForName returns an image now and also takes a callback that receives an
                // image. The second argument is the token Id with an -ic suffix, so Id 42 gives
                // 42-ic.
                imageView.Image = ImageHelper.GetImageForName(token.Appicon, $"{token.Id}-ic", image =>
                {
                    // Only non-null results replace the image. The change is queued on the main
                    // queue so the AppKit view is updated on the main thread.
                    if (image != null)
                    {
                        DispatchQueue.MainQueue.DispatchAsync(() => { imageView.Image = image; });
                    }
                });

                // The 50x50 icon sits 5 points below the card top and is centered horizontally, so
                // its bottom edge at 55 leaves room for the label placed at 58.
                var imageViewTopConstraint = NSLayoutConstraint.Create(imageView, NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal, view, NSLayoutAttribute.Top, 1, 5);
                var imageViewLeftConstraint = NSLayoutConstraint.Create(imageView, NSLayoutAttribute.CenterX,
                    NSLayoutRelation.Equal, view, NSLayoutAttribute.CenterX, 1, 0);
                var imageViewWidthConstraint = NSLayoutConstraint.Create(imageView, NSLayoutAttribute.Width,
                    NSLayoutRelation.Equal, 1, (nfloat) 50.0);
                var imageViewHeightConstraint = NSLayoutConstraint.Create(imageView, NSLayoutAttribute.Height,
                    NSLayoutRelation.Equal, 1, (nfloat) 50.0);
                view.AddSubview(imageView);
                view.AddConstraints(new[]
                    {imageViewTopConstraint, imageViewLeftConstraint, imageViewWidthConstraint, imageViewHeightConstraint});
            }
            else
            {
                var backgroundView = new NSView();
                backgroundView.SetBoundsSize(new CGSize(50, 50));
                backgroundView.WantsLayer = true;
                // A radius of 25 is half of the 50-point side, which turns the square into a
                // circle filled with the token's hex background color.
                backgroundView.Layer.CornerRadius = 25;
                backgroundView.TranslatesAutoresizingMaskIntoConstraints = false;
                backgroundView.Layer.BackgroundColor = NSColorHelper.FromHex(token.BackgroundColor).CGColor;
                var backgroundViewTopConstraint = NSLayoutConstraint.Create(backgroundView, NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal, view, NSLayoutAttribute.Top, 1, 5);
                var backgroundViewLeftConstraint = NSLayoutConstraint.Create(backgroundView, NSLayoutAttribute.CenterX,
                    NSLayoutRelation.Equal, view, NSLayoutAttribute.CenterX, 1, 0);
                var backgroundViewWidthConstraint = NSLayoutConstraint.Create(backgroundView, NSLayoutAttribute.Width,
                    NSLayoutRelation.Equal, 1, (nfloat) 50.0);
                var backgroundViewHeightConstraint = NSLayoutConstraint.Create(backgroundView, NSLayoutAttribute.Height,
                    NSLayoutRelation.Equal, 1, (nfloat) 50.0);
                view.AddSubview(backgroundView);
                view.AddConstraints(new[]
                    {backgroundViewTopConstraint, backgroundViewLeftConstraint, backgroundViewWidthConstraint, backgroundViewHeightConstraint});

                // Takes the first character of the account name in upper case, so bob gives B; a
                // null name gives an empty string.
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

                // The 24-point text band runs from 15 to 39, inside the circle, which spans 5 to
                // 55.
                var textViewTopConstraint = NSLayoutConstraint.Create(firstLetter, NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal, view, NSLayoutAttribute.Top, 1, 15);
                var textViewLeftConstraint = NSLayoutConstraint.Create(firstLetter, NSLayoutAttribute.CenterX,
                    NSLayoutRelation.Equal, view, NSLayoutAttribute.CenterX, 1, 0);
                var textViewWidthConstraint = NSLayoutConstraint.Create(firstLetter, NSLayoutAttribute.Width,
                    NSLayoutRelation.Equal, 1, (nfloat) 50.0);
                var textViewHeightConstraint = NSLayoutConstraint.Create(firstLetter, NSLayoutAttribute.Height,
                    NSLayoutRelation.Equal, 1, (nfloat) 24.0);
                view.AddSubview(firstLetter);
                view.AddConstraints(new[]
                    {textViewTopConstraint, textViewLeftConstraint, textViewWidthConstraint, textViewHeightConstraint});
            }

            // The label shows the name returned by GetCleanAccountName, or an empty string when
            // that returns null, and it wraps by words across the card width.
            var accountLabel = new NSTextField
            {
                StringValue = PlatformCommonHelpers.GetCleanAccountName(token.AccountName) ?? string.Empty,
                DrawsBackground = false,
                LineBreakMode = NSLineBreakMode.ByWordWrapping,
                Editable = false,
                Bordered = false,
                Font = NSFont.SystemFontOfSize(12),
                TranslatesAutoresizingMaskIntoConstraints = false
            };

            var nameTopConstraint = NSLayoutConstraint.Create(accountLabel, NSLayoutAttribute.Top,
                NSLayoutRelation.Equal, view, NSLayoutAttribute.Top, 1, 58);
            // Leading 5 and trailing -5 inset the label 5 points from each side of the card.
            var nameLeftConstraint = NSLayoutConstraint.Create(accountLabel, NSLayoutAttribute.Leading,
                NSLayoutRelation.Equal, view, NSLayoutAttribute.Leading, 1, 5);
            var nameRightConstraint = NSLayoutConstraint.Create(accountLabel, NSLayoutAttribute.Trailing,
                NSLayoutRelation.Equal, view, NSLayoutAttribute.Trailing, 1, -5);
            var nameBottomConstraint = NSLayoutConstraint.Create(accountLabel, NSLayoutAttribute.Bottom,
                NSLayoutRelation.Equal, view, NSLayoutAttribute.Bottom, 1, 5);
            view.AddSubview(accountLabel);
            view.AddConstraints(new[] {nameTopConstraint, nameLeftConstraint, nameRightConstraint, nameBottomConstraint});

            accountLabel.Alignment = NSTextAlignment.Center;
            return cell;
        }

        /// <summary>
        /// The item count is the current size of TokenList, so GetItem indexes stay within it while
        /// the collection is unchanged.
        /// </summary>
        public override nint GetNumberofItems(NSCollectionView collectionView, nint section)
        {
            return TokenList.Count;
        }
    }
}
