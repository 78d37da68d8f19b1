/*
 * Table delegate for the help list that fills each row with a tutorial title and reports the
 * chosen item; its list should match the one the data source counts.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Ralmefen.SafeId.Base.Models;
using SkiaSharp;

namespace Ralmefen.SafeId.Authenticator.Mc.DataSource
{
    public class HelpListTableDelegate : NSTableViewDelegate
    {
        private List<TutorialItem> _dataSource;
        private Action<TutorialItem> _rowSelectCallback;

        public HelpListTableDelegate(List<TutorialItem> displayItems, Action<TutorialItem> rowSelectCallback)
        {
            _dataSource = displayItems;
            _rowSelectCallback = rowSelectCallback;
        }

        public override bool ShouldSelectRow(NSTableView tableView, nint row)
        {
            // The callback runs when the table asks whether the row may be selected, and the row
            // is then always allowed.
            _rowSelectCallback(_dataSource[(int)row]);
            return true;
        }

        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            var cell = (NSTableCellView)tableView.MakeView("HelpTableCell", this);

            // MakeView returns null when no reusable view has this identifier, so a new one is
            // built and tagged for later reuse.
            if (cell == null)
            {
                cell = new NSTableCellView();
                cell.Identifier = "HelpTableCell";
            }
            cell.TextField.StringValue = _dataSource[(int)row].Title;
            return cell;
        }
    }
}
