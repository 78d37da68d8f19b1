/*
 * Table data source for the help list; it only reports the row count, which is the size of the
 * shared HelpItems list, so that list must not be null.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Ralmefen.SafeId.Base.ItemViewModels;
using Ralmefen.SafeId.Base.Models;

namespace Ralmefen.SafeId.Authenticator.Mc.DataSource
{
    public class HelpListDataSource : NSTableViewDataSource
    {
        public List<TutorialItem> HelpItems { get; set; }

        public HelpListDataSource(List<TutorialItem> displayItems)
        {
            HelpItems = displayItems;
        }

        public override nint GetRowCount(NSTableView tableView)
        {
            return HelpItems.Count;
        }
    }
}
