// A plain stand-in for Apple's API: AppKit's view and window controllers, windows and storyboard segues.
// No storyboard is loaded: a controller's view is an empty view until it is given one, and PerformSegue
// only records the identifier it was asked for.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public class NSViewController : NSResponder
    {
        private NSView _view;

        public NSViewController()
        {
        }

        protected NSViewController(IntPtr handle) : base(handle)
        {
        }

        public NSView View
        {
            get
            {
                if (_view == null)
                {
                    _view = new NSView();
                }
                return _view;
            }
            set => _view = value;
        }

        public virtual NSObject RepresentedObject { get; set; }

        // Stand-in only: the identifiers of the segues this controller was asked to perform, in order.
        public List<string> PerformedSegues { get; } = new List<string>();

        public virtual void ViewDidLoad()
        {
        }

        public virtual void ViewDidAppear()
        {
        }

        public virtual void ViewDidDisappear()
        {
        }

        public void PerformSegue(string identifier, NSObject sender)
        {
            PerformedSegues.Add(identifier);
        }

        // Nothing is presented here, so there is nothing to dismiss.
        public void DismissController(NSObject viewController)
        {
        }
    }

    public class NSCollectionViewItem : NSViewController
    {
        public NSCollectionViewItem()
        {
        }
    }

    public class NSWindowController : NSResponder
    {
        protected NSWindowController(IntPtr handle) : base(handle)
        {
        }

        public NSViewController ContentViewController { get; set; }

        public virtual void WindowDidLoad()
        {
        }
    }

    public class NSWindow : NSResponder
    {
        public CGRect Frame { get; set; }

        public bool IsKeyWindow { get; private set; }

        public bool IsMiniaturized { get; private set; }

        public bool CanBecomeKeyWindow => true;

        public void MakeKeyAndOrderFront(NSObject sender)
        {
            IsKeyWindow = true;
        }

        public void Deminiaturize(NSObject sender)
        {
            IsMiniaturized = false;
        }
    }

    public class NSStoryboardSegue : NSObject
    {
        public NSStoryboardSegue()
        {
        }

        public NSStoryboardSegue(string identifier, NSObject sourceController, NSObject destinationController)
        {
            Identifier = identifier;
            SourceController = sourceController;
            DestinationController = destinationController;
        }

        protected NSStoryboardSegue(IntPtr handle) : base(handle)
        {
        }

        protected NSStoryboardSegue(NSObjectFlag x) : base(x)
        {
        }

        public string Identifier { get; }

        public NSObject SourceController { get; }

        public NSObject DestinationController { get; }

        public virtual void Perform()
        {
        }
    }
}
