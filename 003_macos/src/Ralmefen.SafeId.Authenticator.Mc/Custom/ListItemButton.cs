/*
 * Builds a small button whose click pops up a context menu for one entry, with view, edit, delete
 * and zoom items. Each item carries the entry id in its Identifier and a distinct Tag, and all
 * items share one action selector, so a single handler reads both to learn which entry and which
 * command.
 */
using System;
using AppKit;
using CoreGraphics;
using ObjCRuntime;
using Ralmefen.SafeId.Base.Services;

namespace Ralmefen.SafeId.Authenticator.Mc.Custom
{
    public class ListItemButton : NSButton, INSMenuDelegate
    {
        public ListItemButton(string id) : base(new CGRect(0, 0, 30, 40))
        {
            var theMenu = new NSMenu("Item Context Menu") { Delegate = this }; // we are the delegate
            // No target is set, so AppKit sends viewMenuItem: up the responder chain, and tags 0
            // to 3 tell the commands apart.
            var viewItem = new NSMenuItem() { Title = TextProvider.GetValue("view"), Action = new Selector("viewMenuItem:"), Tag = 0,Identifier = id };
            var editItem = new NSMenuItem() { Title = TextProvider.GetValue("edit"), Action = new Selector("viewMenuItem:"), Tag = 1, Identifier = id };
            var deleteItem = new NSMenuItem() { Title = TextProvider.GetValue("delete"), Action = new Selector("viewMenuItem:"), Tag = 2, Identifier = id };
            var zoomItem = new NSMenuItem() { Title = TextProvider.GetValue("zoom"), Action = new Selector("viewMenuItem:"), Tag = 3, Identifier = id };

            theMenu.AddItem(viewItem);
            theMenu.AddItem(editItem);
            theMenu.AddItem(deleteItem);
            theMenu.AddItem(zoomItem);
            this.Menu = theMenu;
            
        }

        public void MenuWillHighlightItem(NSMenu menu, NSMenuItem item)
        {

        }

        public override void MouseDown(NSEvent theEvent)
        {
            base.MouseDown(theEvent);
            // Adding the window origin to the window-relative click point gives a screen point,
            // which is what PopUpMenu expects when no view is passed.
            var loc = new CGPoint(Window.Frame.X + theEvent.LocationInWindow.X, Window.Frame.Y + theEvent.LocationInWindow.Y);

            this.Menu.PopUpMenu(Menu.ItemAt(0), loc, null);
        }
    }
}
