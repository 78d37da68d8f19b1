/*
 * Table cell view whose only data, the account name, is read from and written to a text-field
 * outlet.
 */
using System;
using AppKit;
using Foundation;

namespace Ralmefen.SafeId.Authenticator.Mc.Views
{
    [Register("TokenListItemViewCell")]
    public class TokenListItemViewCell : NSTableCellView
    {
        public TokenListItemViewCell()
        {
        }

        public TokenListItemViewCell(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public TokenListItemViewCell(NSCoder coder) : base(coder)
        {
        }

        /// <summary>
        /// AccountName
        /// </summary>
        /// <value>The account name.</value>
        public string AccountName
        {
            // Both accessors go straight to the outlet, so LblAccountName must be connected before
            // AccountName is used, or a NullReferenceException is thrown.
            get
            { return LblAccountName.StringValue; }
            set
            { LblAccountName.StringValue = value; }
        }

        [Outlet]
        NSTextField LblAccountName { get; set; }

        /// <summary>
        /// Disposes the label and clears the outlet, so a second call finds null and does nothing.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (LblAccountName != null)
            {
                LblAccountName.Dispose();
                LblAccountName = null;
            }
        }
    }
}
