/*
 * A text-editing delegate whose command handler only passes each command selector on to the base
 * implementation and adds no behaviour of its own.
 */
using AppKit;
using Foundation;
using ObjCRuntime;

namespace Ralmefen.SafeId.Authenticator.Mc.Utils
{
    public class DnReturnCmdTestDelegate : NSControlTextEditingDelegate
    {

        public override bool DoCommandBySelector(NSControl control, NSTextView textView, Selector commandSelector)
        {
            return base.DoCommandBySelector(control, textView, commandSelector);
        }

        public DnReturnCmdTestDelegate() : base()
        {
        }
    }
}
