/*
 * Replaces the view shown in the source RootViewController's MainContent area with the destination
 * controller's view, sized to fill that area and to follow it when it resizes.
 */
using AppKit;
using Foundation;
using System;

namespace Ralmefen.SafeId.Authenticator.Mc.Utils
{
    [Register("MainNavigationSegue")]
    public class MainNavigationSegue : NSStoryboardSegue
    {
        public MainNavigationSegue() : base()
        {
        }

        public MainNavigationSegue(string identifier, NSObject sourceController, NSObject destinationController) : base(identifier, sourceController, destinationController)
        {
        }

        public MainNavigationSegue(IntPtr handle) : base(handle)
        {
        }

        public MainNavigationSegue(NSObjectFlag x) : base(x)
        {
        }

        /// <summary>
        /// The source must be a RootViewController and the destination an NSViewController;
        /// otherwise the as casts yield null and the dereferences below throw. Only the first
        /// existing subview is removed, so MainContent is expected to hold at most one page at a
        /// time.
        /// </summary>
        public override void Perform()
        {
            NSViewController destinationController = DestinationController as NSViewController;
            RootViewController sourceController = SourceController as RootViewController;

            if(sourceController.MainContent.Subviews.Length > 0)
            {
                sourceController.MainContent.Subviews[0].RemoveFromSuperview();
            }

            // The frame starts at the container's full size, and the autoresizing mask keeps it
            // matching when the window resizes.
            destinationController.View.Frame = new CoreGraphics.CGRect(0, 0, sourceController.MainContent.Frame.Width, sourceController.MainContent.Frame.Height);
            destinationController.View.AutoresizingMask = (NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable);
            sourceController.MainContent.AddSubview(destinationController.View);
        }
    }
}
