/*
 * Wraps a TokenDisplayItem in an NSObject that is registered with Objective-C as
 * TokenDisplayModel, and exposes the token's account name and logo URL.
 */
using CoreFoundation;
using CoreGraphics;
using Ralmefen.SafeId.Base.ItemViewModels;
using Foundation;

namespace Ralmefen.SafeId.Authenticator.Mc.Models
{
    [Register("TokenDisplayModel")]
    public class NSTokenDisplayItem : NSObject
    {
        TokenDisplayItem _token;

        public NSTokenDisplayItem() : base()
        {
        }

        public NSTokenDisplayItem(TokenDisplayItem token) : base()
        {
            _token = token;
        }

        /// <summary>
        /// Null-conditional access returns null when no token was supplied, as with the
        /// parameterless constructor, or when the token has no Token.
        /// </summary>
        public string AccountName => _token?.Token?.AccountName;

        public string ImageUrl => _token?.Token?.Applogo;

    }
}
