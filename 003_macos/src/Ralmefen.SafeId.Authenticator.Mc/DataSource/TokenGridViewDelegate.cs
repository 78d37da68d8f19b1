/*
 * Flow-layout delegate that overrides nothing, so all base behavior applies.
 */
using AppKit;
using CoreGraphics;

namespace Ralmefen.SafeId.Authenticator.Mc.DataSource
{
    public class TokenGridViewDelegate : NSCollectionViewDelegateFlowLayout
    {
    }
}
