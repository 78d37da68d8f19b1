/*
 * Table data source for the device list; it only reports the row count, which is the size of the
 * public Items list, so that list must not be null.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Ralmefen.SafeId.Base.ItemViewModels;

namespace Ralmefen.SafeId.Authenticator.Mc.DataSource
{
    public class UserDeviceDataSource : NSTableViewDataSource
    {
        public List<DeviceItemViewModel> Items { get; set; }

        public UserDeviceDataSource(List<DeviceItemViewModel> displayItems)
        {
            Items = displayItems;
        }

        public override nint GetRowCount(NSTableView tableView)
        {
            return Items.Count;
        }
    }
}
