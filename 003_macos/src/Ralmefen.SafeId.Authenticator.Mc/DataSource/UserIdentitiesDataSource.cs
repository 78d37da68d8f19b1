/*
 * Supplies the identities table's row count from the Items list, which can be replaced through its
 * setter.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Ralmefen.SafeId.Base.ItemViewModels;
using Foundation;

namespace Ralmefen.SafeId.Authenticator.Mc.DataSource
{
    public class UserIdentitiesDataSource : NSTableViewDataSource
    {
        public List<IdentityItemViewModel> Items { get; set; }
        #region Contructors
        public UserIdentitiesDataSource(List<IdentityItemViewModel> displayItems)
        {
            Items = displayItems;
        }
        #endregion

        #region Override Methods
        public override nint GetRowCount(NSTableView tableView)
        {
            // Read on each call, so replacing Items changes the count the next time the table
            // asks.
            return Items.Count;
        }
        #endregion
    }
}
