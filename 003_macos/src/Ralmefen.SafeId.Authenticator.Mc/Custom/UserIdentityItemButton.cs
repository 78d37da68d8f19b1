/*
 * Builds a button that pops up a context menu of actions for one user identity, with each item
 * carrying the identity string and the userIdentityMenuItem: selector.
 */
using System;
using AppKit;
using CoreGraphics;
using Ralmefen.SafeId.Base.ItemViewModels;
using Ralmefen.SafeId.Base.Services;
using ObjCRuntime;

namespace Ralmefen.SafeId.Authenticator.Mc.Custom
{
    public class UserIdentityItemButton : NSButton, INSMenuDelegate
    {
        public UserIdentityItemButton(IdentityItemViewModel model) : base(new CGRect(0, 0, 30, 40))
        {
            var theMenu = new NSMenu("Item Context Menu") { Delegate = this }; // we are the delegate
            // Verify (tag 0) needs NeedVerify. Mark-as-primary (tag 2) needs both IsNotPrimary and
            // CanMakePrimary. Delete (tag 3) needs IsNotPrimary.
            if (model.NeedVerify)
            {
            	var verifyItem = new NSMenuItem() { Title = TextProvider.GetValue("verify"), Action = new Selector("userIdentityMenuItem:"), Tag = 0, Identifier = model.Identity };
            	theMenu.AddItem(verifyItem);
            }
            if (model.IsNotPrimary)
            {
                if (model.CanMakePrimary)
                {
                    var markAsPrimary = new NSMenuItem() { Title = TextProvider.GetValue("mark_as_primary"), Action = new Selector("userIdentityMenuItem:"), Tag = 2, Identifier = model.Identity };
                    theMenu.AddItem(markAsPrimary); 
                }
            	var deleteItem = new NSMenuItem() { Title = TextProvider.GetValue("delete"), Action = new Selector("userIdentityMenuItem:"), Tag = 3, Identifier = model.Identity };
                theMenu.AddItem(deleteItem); 
            }
			
            // When NeedVerify and IsNotPrimary are both false, no item is added and the menu is
            // empty.
            this.Menu = theMenu;
            
        }

        public void MenuWillHighlightItem(NSMenu menu, NSMenuItem item)
        {

        }

        public override void MouseDown(NSEvent theEvent)
        {
            base.MouseDown(theEvent);
            var loc = new CGPoint(Window.Frame.X + theEvent.LocationInWindow.X, Window.Frame.Y + theEvent.LocationInWindow.Y);

            // The first item added is placed at the screen point made from the window origin plus
            // the click location.
            this.Menu.PopUpMenu(Menu.ItemAt(0), loc, null);
        }
    }
}
