/*
 * Registers a storyboard segue under the name ReplaceViewSeque; each constructor only passes its
 * arguments through to NSStoryboardSegue.
 */
using AppKit;
using Foundation;
using System;

namespace Ralmefen.SafeId.Authenticator.Mc.Utils
{
    [Register("ReplaceViewSeque")]
    public class ReplaceViewSeque : NSStoryboardSegue
    {
        public ReplaceViewSeque() : base()
        {
        }

        public ReplaceViewSeque(string identifier, NSObject sourceController, NSObject destinationController) : base(identifier, sourceController, destinationController)
        {
        }

        public ReplaceViewSeque(IntPtr handle) : base(handle)
        {
        }

        public ReplaceViewSeque(NSObjectFlag x) : base(x)
        {
        }

        /// <summary>
        /// Overrides Perform without calling base, so performing this segue changes no views.
        /// </summary>
        public override void Perform()
        {
        }
    }
}
