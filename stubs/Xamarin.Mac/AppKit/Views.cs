// A plain stand-in for Apple's API: AppKit's responder and view classes. A view keeps its subviews, frame,
// bounds, flags and the values it is given; nothing is laid out or drawn.
using System;
using System.Collections.Generic;
using CoreAnimation;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public class NSResponder : NSObject
    {
        public NSResponder()
        {
        }

        protected NSResponder(IntPtr handle) : base(handle)
        {
        }

        public NSMenu Menu { get; set; }

        public virtual void KeyDown(NSEvent theEvent)
        {
        }

        public virtual void KeyUp(NSEvent theEvent)
        {
        }

        public virtual void MouseDown(NSEvent theEvent)
        {
        }
    }

    public class NSView : NSResponder
    {
        private readonly List<NSView> _subviews = new List<NSView>();
        private readonly List<NSLayoutConstraint> _constraints = new List<NSLayoutConstraint>();
        private NSView _superview;
        private CGRect _frame;
        private CGRect _bounds;
        private bool _wantsLayer;

        public NSView()
        {
        }

        public NSView(CGRect frameRect)
        {
            Frame = frameRect;
        }

        protected NSView(IntPtr handle) : base(handle)
        {
        }

        protected NSView(NSCoder coder)
        {
        }

        public CGRect Frame
        {
            get => _frame;
            set
            {
                _frame = value;
                _bounds = new CGRect(_bounds.X, _bounds.Y, value.Width, value.Height);
            }
        }

        public CGRect Bounds
        {
            get => _bounds;
            set => _bounds = value;
        }

        public NSView[] Subviews
        {
            get
            {
                lock (_subviews)
                {
                    return _subviews.ToArray();
                }
            }
        }

        // No window holds a view here.
        public NSWindow Window => null;

        public bool Hidden { get; set; }

        public string Identifier { get; set; }

        public bool AutoresizesSubviews { get; set; }

        public NSViewResizingMask AutoresizingMask { get; set; }

        public bool TranslatesAutoresizingMaskIntoConstraints { get; set; } = true;

        public NSView NextKeyView { get; set; }

        public CALayer Layer { get; set; }

        // A view that wants a layer gets one, as in AppKit.
        public bool WantsLayer
        {
            get => _wantsLayer;
            set
            {
                _wantsLayer = value;
                if (value && Layer == null)
                {
                    Layer = new CALayer();
                }
            }
        }

        public void AddSubview(NSView aView)
        {
            aView.RemoveFromSuperview();
            lock (_subviews)
            {
                _subviews.Add(aView);
            }
            aView._superview = this;
        }

        public void RemoveFromSuperview()
        {
            var superview = _superview;
            if (superview == null)
            {
                return;
            }
            lock (superview._subviews)
            {
                superview._subviews.Remove(this);
            }
            _superview = null;
        }

        public void AddConstraint(NSLayoutConstraint constraint)
        {
            _constraints.Add(constraint);
        }

        public void AddConstraints(NSLayoutConstraint[] constraints)
        {
            _constraints.AddRange(constraints);
        }

        // Layout is not computed here: the priorities are not kept.
        public void SetContentCompressionResistancePriority(float priority, NSLayoutConstraintOrientation orientation)
        {
        }

        public void SetContentHuggingPriorityForOrientation(float priority, NSLayoutConstraintOrientation orientation)
        {
        }

        public void SetFrameSize(CGSize newSize)
        {
            Frame = new CGRect(_frame.X, _frame.Y, newSize.Width, newSize.Height);
        }

        public void SetBoundsSize(CGSize newSize)
        {
            Bounds = new CGRect(_bounds.X, _bounds.Y, newSize.Width, newSize.Height);
        }

        // The rectangle in the coordinates of the given view, or of the window when it is null
        // (the frame origins of the views between are added; views are taken as unflipped and unscaled).
        public CGRect ConvertRectToView(CGRect aRect, NSView aView)
        {
            var x = aRect.X;
            var y = aRect.Y;
            for (var view = this; view != null && view != aView; view = view._superview)
            {
                x += view._frame.X;
                y += view._frame.Y;
            }
            return new CGRect(x, y, aRect.Width, aRect.Height);
        }

        // Nothing scrolls here.
        public void ScrollPoint(CGPoint aPoint)
        {
        }

        // Nothing is drawn here; a view that draws (SkiaSharp's SKCanvasView) does its work when it is asked.
        public virtual void SetNeedsDisplayInRect(CGRect invalidRect)
        {
        }
    }

    public class NSControl : NSView
    {
        public NSControl()
        {
        }

        public NSControl(CGRect frameRect) : base(frameRect)
        {
        }

#pragma warning disable CS0067 // raised by a user's click, which does not happen here
        public event EventHandler Activated;
#pragma warning restore CS0067

        public NSTextAlignment Alignment { get; set; }

        public bool Enabled { get; set; } = true;

        public NSFont Font { get; set; }

        public NSLineBreakMode LineBreakMode { get; set; }

        public string StringValue { get; set; } = string.Empty;
    }

    public class NSButton : NSControl
    {
        public NSButton()
        {
        }

        public NSButton(CGRect frameRect) : base(frameRect)
        {
        }

        public string Title { get; set; } = string.Empty;

        public string AlternateTitle { get; set; } = string.Empty;

        public NSBezelStyle BezelStyle { get; set; }

        public bool Bordered { get; set; } = true;

        public NSColor ContentTintColor { get; set; }

        public NSImage Image { get; set; }

        public NSImageScale ImageScaling { get; set; }

        public NSCellStateValue State { get; set; }

        // The button's look is not kept: nothing is drawn.
        public void SetButtonType(NSButtonType aType)
        {
        }
    }

    public class NSTextField : NSControl
    {
        public NSTextField()
        {
        }

#pragma warning disable CS0067 // raised by a user's typing, which does not happen here
        public event EventHandler Changed;
#pragma warning restore CS0067

        public NSTextFieldBezelStyle BezelStyle { get; set; }

        public bool Bezeled { get; set; }

        public bool Bordered { get; set; }

        public bool DrawsBackground { get; set; }

        public bool Editable { get; set; }

        public bool Selectable { get; set; }

        public string PlaceholderString { get; set; }

        public NSColor TextColor { get; set; }
    }

    public class NSSecureTextField : NSTextField
    {
    }

    public class NSImageView : NSControl
    {
        public NSImage Image { get; set; }

        public NSImageScale ImageScaling { get; set; }
    }

    public class NSSwitch : NSControl
    {
        public nint State { get; set; }
    }

    public class NSProgressIndicator : NSView
    {
        public NSProgressIndicatorStyle Style { get; set; }

        public bool Indeterminate { get; set; }

        public bool UsesThreadedAnimation { get; set; }

        // Nothing is animated here.
        public void StartAnimation(NSObject sender)
        {
        }

        public void StopAnimation(NSObject sender)
        {
        }
    }

    public class NSClipView : NSView
    {
    }

    public class NSScrollView : NSView
    {
        public NSClipView ContentView { get; set; } = new NSClipView();
    }

    public class NSBox : NSView
    {
    }

    public class NSText : NSView
    {
    }

    public class NSTextView : NSText
    {
    }

    public class NSCollectionView : NSView
    {
        public INSCollectionViewDataSource DataSource { get; set; }

        public INSCollectionViewDelegate Delegate { get; set; }

        // Items are not made here: nothing is shown.
        public void ReloadData()
        {
        }
    }

    public class NSTableColumn : NSObject
    {
    }

    public class NSTableView : NSControl
    {
        public NSTableViewDataSource DataSource { get; set; }

        public NSTableViewDelegate Delegate { get; set; }

        // Cell views come from the storyboard, which is not loaded here.
        public NSView MakeView(string identifier, NSObject owner)
        {
            return null;
        }
    }

    public class NSTableCellView : NSView
    {
        public NSTableCellView()
        {
        }

        protected NSTableCellView(IntPtr handle) : base(handle)
        {
        }

        protected NSTableCellView(NSCoder coder) : base(coder)
        {
        }

        public NSTextField TextField { get; set; }
    }

    public class NSToolbarItem : NSObject
    {
        public string Title { get; set; }

        public NSView View { get; set; }
    }
}
