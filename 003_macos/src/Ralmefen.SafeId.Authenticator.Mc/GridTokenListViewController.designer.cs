using Foundation;

namespace Ralmefen.SafeId.Authenticator.Mc
{
    [Register("GridTokenListViewController")]
    partial class GridTokenListViewController
    {
        [Outlet]
        AppKit.NSButton BtnAddNewToken { get; set; }

        [Outlet]
        AppKit.NSProgressIndicator BusyIndicator { get; set; }

        [Outlet]
        AppKit.NSScrollView CollectionViewContainer { get; set; }

        [Outlet]
        AppKit.NSCollectionView HeroCardCollectionView { get; set; }

        [Outlet]
        AppKit.NSView HeroCardContainer { get; set; }

        [Outlet]
        AppKit.NSImageView HeroImageView { get; set; }

        [Outlet]
        AppKit.NSView ImageCustomView { get; set; }

        [Outlet]
        AppKit.NSTextField LblNoTokens { get; set; }

        [Outlet]
        AppKit.NSTextField LblNoTokensTitle { get; set; }

        [Outlet]
        AppKit.NSTextField LblToastMessage { get; set; }

        [Outlet]
        AppKit.NSTextField LblTokenTitle { get; set; }

        [Outlet]
        AppKit.NSView MessageView { get; set; }

        [Outlet]
        AppKit.NSLayoutConstraint MessageViewHeightConstraint { get; set; }

        [Action("AddNewTokenClick:")]
        partial void AddNewTokenClick(Foundation.NSObject sender);

        void ReleaseDesignerOutlets()
        {
            if (BtnAddNewToken != null)
            {
                BtnAddNewToken.Dispose();
                BtnAddNewToken = null;
            }

            if (CollectionViewContainer != null)
            {
                CollectionViewContainer.Dispose();
                CollectionViewContainer = null;
            }

            if (HeroCardCollectionView != null)
            {
                HeroCardCollectionView.Dispose();
                HeroCardCollectionView = null;
            }

            if (HeroCardContainer != null)
            {
                HeroCardContainer.Dispose();
                HeroCardContainer = null;
            }

            if (HeroImageView != null)
            {
                HeroImageView.Dispose();
                HeroImageView = null;
            }

            if (ImageCustomView != null)
            {
                ImageCustomView.Dispose();
                ImageCustomView = null;
            }

            if (LblNoTokens != null)
            {
                LblNoTokens.Dispose();
                LblNoTokens = null;
            }

            if (LblNoTokensTitle != null)
            {
                LblNoTokensTitle.Dispose();
                LblNoTokensTitle = null;
            }

            if (LblToastMessage != null)
            {
                LblToastMessage.Dispose();
                LblToastMessage = null;
            }

            if (LblTokenTitle != null)
            {
                LblTokenTitle.Dispose();
                LblTokenTitle = null;
            }

            if (MessageView != null)
            {
                MessageView.Dispose();
                MessageView = null;
            }

            if (MessageViewHeightConstraint != null)
            {
                MessageViewHeightConstraint.Dispose();
                MessageViewHeightConstraint = null;
            }

            if (BusyIndicator != null)
            {
                BusyIndicator.Dispose();
                BusyIndicator = null;
            }
        }
    }
}
