// A plain stand-in for Apple's API: the AppKit protocols (as interfaces) and the protocol classes that
// 003_macos subclasses for its tables, collections, menus and text fields. Their defaults answer as an
// empty table or collection would.
using System;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public interface INSMenuDelegate
    {
    }

    public interface INSPasteboardWriting
    {
    }

    public interface INSCollectionViewDataSource
    {
    }

    public interface INSCollectionViewDelegate
    {
    }

    public class NSTableViewDataSource : NSObject
    {
        public NSTableViewDataSource()
        {
        }

        public virtual nint GetRowCount(NSTableView tableView)
        {
            return 0;
        }
    }

    public class NSTableViewDelegate : NSObject
    {
        public NSTableViewDelegate()
        {
        }

        public virtual NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            return null;
        }

        public virtual bool ShouldSelectRow(NSTableView tableView, nint row)
        {
            return true;
        }
    }

    public abstract class NSCollectionViewDataSource : NSObject, INSCollectionViewDataSource
    {
        protected NSCollectionViewDataSource()
        {
        }

        public abstract nint GetNumberofItems(NSCollectionView collectionView, nint section);

        public abstract NSCollectionViewItem GetItem(NSCollectionView collectionView, NSIndexPath indexPath);
    }

    public class NSCollectionViewDelegateFlowLayout : NSObject, INSCollectionViewDelegate
    {
        public NSCollectionViewDelegateFlowLayout()
        {
        }
    }

    public class NSControlTextEditingDelegate : NSObject
    {
        public NSControlTextEditingDelegate()
        {
        }

        public virtual bool DoCommandBySelector(NSControl control, NSTextView textView, Selector commandSelector)
        {
            return false;
        }
    }
}
