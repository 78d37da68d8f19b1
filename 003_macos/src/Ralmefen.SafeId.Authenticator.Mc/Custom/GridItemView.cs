/*
 * Passes a mouse press on this view to the callback given at construction, along with the view's
 * stored index, so one handler can tell many views apart.
 */
using System;
using AppKit;


namespace Ralmefen.SafeId.Authenticator.Mc.Custom
{
    public class GridItemView : NSView
    {
        int _index = 0;
        Action<int> _mouseClickCallback;
        public GridItemView(Action<int> mouseClickCallback, int index)
        {
            _index = index;
            _mouseClickCallback = mouseClickCallback;
        }

        public override void MouseDown(NSEvent theEvent)
        {
            _mouseClickCallback(_index);
        }
    }
}
