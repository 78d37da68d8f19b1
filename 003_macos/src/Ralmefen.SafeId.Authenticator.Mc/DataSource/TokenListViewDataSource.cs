/*
 * Reports to an AppKit table view a row count equal to the current size of the TokenDisplayItem
 * collection it was given. It supplies no cell content itself.
 */
using System;
using AppKit;
using Ralmefen.SafeId.Base.ItemViewModels;
using System.Collections.ObjectModel;

namespace Ralmefen.SafeId.Authenticator.Mc.DataSource
{
	public class TokenListViewDataSource : NSTableViewDataSource
	{
		public TokenListViewDataSource(ObservableCollection<TokenDisplayItem> displayItems)
		{
			TokenList = displayItems;
		}

		public ObservableCollection<TokenDisplayItem> TokenList { get; set; }

		public override nint GetRowCount(NSTableView tableView) => TokenList.Count;
	}
}
