/*
 * Builds a button that pops up a context menu for one user device, with the device id in each item
 * and the userDeviceMenuItem: selector shared by all.
 */
using System;
using AppKit;
using CoreGraphics;
using ObjCRuntime;
using Ralmefen.SafeId.Base.Services;

namespace Ralmefen.SafeId.Authenticator.Mc.Custom
{
    public class UserDeviceItemButton : NSButton, INSMenuDelegate
    {
        public UserDeviceItemButton(string id, bool isNotPrimary) : base(new CGRect(0, 0, 30, 40))
        {
            var theMenu = new NSMenu("Item Context Menu") { Delegate = this }; // we are the delegate
            // Only a device that is not primary gets mark-as-primary (tag 1), while delete (tag 2)
            // is always added. The menu therefore has one or two items, and item 0 always exists.
            if (isNotPrimary)
            {
            	var markAsPrimary = new NSMenuItem() { Title = TextProvider.GetValue("mark_as_primary"), Action = new Selector("userDeviceMenuItem:"), Tag = 1, Identifier = id };
            	theMenu.AddItem(markAsPrimary);
            }
            
            var deleteItem = new NSMenuItem() { Title = TextProvider.GetValue("delete"), Action = new Selector("userDeviceMenuItem:"), Tag = 2, Identifier = id };

            theMenu.AddItem(deleteItem);
            this.Menu = theMenu;
            
        }

        public void MenuWillHighlightItem(NSMenu menu, NSMenuItem item)
        {

        }

        public override void MouseDown(NSEvent theEvent)
        {
            base.MouseDown(theEvent);
            var loc = new CGPoint(Window.Frame.X + theEvent.LocationInWindow.X, Window.Frame.Y + theEvent.LocationInWindow.Y);

            this.Menu.PopUpMenu(Menu.ItemAt(0), loc, null);
        }
    }
}
