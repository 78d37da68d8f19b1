/*
 * Builds a small button that pops up a context menu for one token sync entry at the click point.
 * Back-up and download items appear only when the view model allows them, while view, edit and
 * delete always appear. Every item carries the token id and shares the mytokenMenuItem: selector.
 */
using System;
using AppKit;
using CoreGraphics;
using Ralmefen.SafeId.Base.ItemViewModels;
using Ralmefen.SafeId.Base.Services;
using ObjCRuntime;

namespace Ralmefen.SafeId.Authenticator.Mc.Custom
{
    public class TokenUploadItemButton : NSButton, INSMenuDelegate
    {
        public TokenUploadItemButton(TokenSyncItemViewModel token) : base(new CGRect(0, 0, 30, 40))
        {
            var theMenu = new NSMenu("Item Context Menu") { Delegate = this }; // we are the delegate
            // Tags are fixed per command rather than by position, so the handler sees the same tag
            // whichever optional items were left out.
            if (token.UploadVisible)
            {
                var uploadItem = new NSMenuItem() { Title = TextProvider.GetValue("back_up"), Action = new Selector("mytokenMenuItem:"), Tag = 0, Identifier = token.Id.ToString() };
                theMenu.AddItem(uploadItem);
            }
            if (token.DownloadVisible)
            {
                var downloadItem = new NSMenuItem() { Title = TextProvider.GetValue("download"), Action = new Selector("mytokenMenuItem:"), Tag = 1, Identifier = token.Id.ToString() };
                theMenu.AddItem(downloadItem); 
            }
            var viewItem = new NSMenuItem() { Title = TextProvider.GetValue("view"), Action = new Selector("mytokenMenuItem:"), Tag = 2, Identifier = token.Id.ToString() };
            var editItem = new NSMenuItem() { Title = TextProvider.GetValue("edit"), Action = new Selector("mytokenMenuItem:"), Tag = 3, Identifier = token.Id.ToString() };
            var deleteItem = new NSMenuItem() { Title = TextProvider.GetValue("delete"), Action = new Selector("mytokenMenuItem:"), Tag = 4, Identifier = token.Id.ToString() };

            theMenu.AddItem(viewItem);
            theMenu.AddItem(editItem);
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

            // Item 0 is placed at the click point. It is the back-up item, the download item or
            // view, depending on which optional items were added.
            this.Menu.PopUpMenu(Menu.ItemAt(0), loc, null);
        }
    }
}
