// A plain stand-in for Apple's API: AppKit's colours, fonts, menus, alerts, events, layout constraints,
// workspace and open panel. They keep what they are given; nothing is shown on screen.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public class NSColor : NSObject
    {
        private NSColor(double red, double green, double blue, double alpha)
        {
            RedComponent = red;
            GreenComponent = green;
            BlueComponent = blue;
            AlphaComponent = alpha;
        }

        public static NSColor Clear => new NSColor(0, 0, 0, 0);

        public static NSColor White => new NSColor(1, 1, 1, 1);

        // The light window background.
        public static NSColor WindowBackground => FromRgb(236, 236, 236);

        public static NSColor FromRgb(int red, int green, int blue)
        {
            return FromRgba(red, green, blue, 255);
        }

        public static NSColor FromRgba(int red, int green, int blue, int alpha)
        {
            return new NSColor(red / 255.0, green / 255.0, blue / 255.0, alpha / 255.0);
        }

        internal double RedComponent { get; }

        internal double GreenComponent { get; }

        internal double BlueComponent { get; }

        internal double AlphaComponent { get; }

        public CGColor CGColor => new CGColor();
    }

    public class NSFont : NSObject
    {
        private NSFont()
        {
        }

        public static NSFont SystemFontOfSize(nfloat fontSize)
        {
            return new NSFont();
        }

        public static NSFont BoldSystemFontOfSize(nfloat fontSize)
        {
            return new NSFont();
        }
    }

    public class NSEvent : NSObject
    {
        public ushort KeyCode { get; set; }

        public CGPoint LocationInWindow { get; set; }
    }

    public class NSMenu : NSObject
    {
        private readonly List<NSMenuItem> _items = new List<NSMenuItem>();

        public NSMenu(string aTitle)
        {
            Title = aTitle;
        }

        public string Title { get; set; }

        public INSMenuDelegate Delegate { get; set; }

        public void AddItem(NSMenuItem newItem)
        {
            _items.Add(newItem);
        }

        public NSMenuItem ItemAt(nint index)
        {
            return index >= 0 && index < _items.Count ? _items[(int)index] : null;
        }

        public void RemoveAllItems()
        {
            _items.Clear();
        }

        // No menu is shown here and no user picks an item.
        public bool PopUpMenu(NSMenuItem item, CGPoint location, NSView view)
        {
            return false;
        }
    }

    public class NSMenuItem : NSObject
    {
        public NSMenuItem()
        {
        }

        public string Title { get; set; } = string.Empty;

        public Selector Action { get; set; }

        public bool Hidden { get; set; }

        public string Identifier { get; set; }

        public nint Tag { get; set; }
    }

    public class NSAlert : NSObject
    {
        public NSAlert()
        {
        }

        public NSAlertStyle AlertStyle { get; set; }

        public string MessageText { get; set; }

        public string InformativeText { get; set; }

        public NSButton AddButton(string title)
        {
            return new NSButton { Title = title };
        }

        // No sheet is shown here and no one answers it.
        public void BeginSheet(NSWindow window)
        {
        }

        public void BeginSheetForResponse(NSWindow window, Action<nint> onEnded)
        {
        }
    }

    public class NSLayoutConstraint : NSObject
    {
        private NSLayoutConstraint(nfloat constant)
        {
            Constant = constant;
        }

        public static NSLayoutConstraint Create(NSObject view1, NSLayoutAttribute attribute1, NSLayoutRelation relation,
            NSObject view2, NSLayoutAttribute attribute2, nfloat multiplier, nfloat constant)
        {
            return new NSLayoutConstraint(constant);
        }

        public static NSLayoutConstraint Create(NSObject view1, NSLayoutAttribute attribute, NSLayoutRelation relation,
            nfloat multiplier, nfloat constant)
        {
            return new NSLayoutConstraint(constant);
        }

        public nfloat Constant { get; set; }
    }

    public class NSPasteboard : NSObject
    {
        private static readonly NSPasteboard _generalPasteboard = new NSPasteboard();
        private readonly List<INSPasteboardWriting> _objects = new List<INSPasteboardWriting>();

        public static NSPasteboard GeneralPasteboard => _generalPasteboard;

        public static string NSPasteboardTypeString => "public.utf8-plain-text";

        public nint ClearContents()
        {
            lock (_objects)
            {
                _objects.Clear();
            }
            return 0;
        }

        public bool WriteObjects(INSPasteboardWriting[] objects)
        {
            lock (_objects)
            {
                _objects.AddRange(objects);
            }
            return true;
        }

        public string GetStringForType(string dataType)
        {
            if (dataType != NSPasteboardTypeString)
            {
                return null;
            }
            lock (_objects)
            {
                return _objects.OfType<NSString>().FirstOrDefault();
            }
        }
    }

    public class NSWorkspace : NSObject
    {
        private static readonly NSWorkspace _sharedWorkspace = new NSWorkspace();

        public static NSWorkspace SharedWorkspace => _sharedWorkspace;

        // There is no browser here: nothing is opened.
        public bool OpenUrl(NSUrl url)
        {
            return false;
        }
    }

    public class NSOpenPanel : NSWindow
    {
        private NSOpenPanel()
        {
        }

        public static NSOpenPanel OpenPanel => new NSOpenPanel();

        // Stand-in only: no one sits at this machine to pick a file, so the caller that plays the user
        // says here what is picked; no answer or an empty one means the user cancelled.
        public static Func<NSOpenPanel, NSUrl[]> UserPicks { get; set; }

        public bool CanChooseFiles { get; set; } = true;

        public bool CanChooseDirectories { get; set; }

        public bool AllowsMultipleSelection { get; set; }

        public string[] AllowedFileTypes { get; set; }

        public NSUrl[] Urls { get; private set; } = new NSUrl[0];

        public NSUrl Url => Urls.FirstOrDefault();

        // 1 when the user picked, 0 when the user cancelled.
        public nint RunModal()
        {
            Urls = UserPicks?.Invoke(this) ?? new NSUrl[0];
            return Urls.Length > 0 ? 1 : 0;
        }
    }
}
