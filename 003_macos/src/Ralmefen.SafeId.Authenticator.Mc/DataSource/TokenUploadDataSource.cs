/*
 * Supplies the token upload table's row count from the Items list. The row count tracks whatever
 * list Items currently holds.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Ralmefen.SafeId.Base.ItemViewModels;
using Foundation;

namespace Ralmefen.SafeId.Authenticator.Mc.DataSource
{
    public class TokenUploadDataSource : NSTableViewDataSource
    {
        public List<TokenSyncItemViewModel> Items { get; set; }
        #region Contructors
        public TokenUploadDataSource(List<TokenSyncItemViewModel> displayItems)
        {
            Items = displayItems;
        }
        #endregion

        #region Override Methods
        public override nint GetRowCount(NSTableView tableView)
        {
            // Evaluated on each call, so a new Items list shows up the next time the table asks.
            return Items.Count;
        }
        #endregion
    }
}
