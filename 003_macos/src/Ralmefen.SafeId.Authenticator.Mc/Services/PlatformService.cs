/*
 * Acts as the macOS platform layer for the shared view models: navigation, dialogs and toolbar
 * changes are not done here but handed to callback properties that the window code assigns.
 * Navigation keeps a back stack of ViewStackItem entries; NavigateToAsync resets per-page state,
 * pushes the target and raises NavigationChangedCallback, and NavigateFromAsync pops one entry and
 * shows the one beneath it again without pushing it twice. Methods ending in OnUI queue the same
 * work on the main dispatch queue, while the others run on the calling thread.
 */
using Ralmefen.SafeId.Authenticator.Mc.Models;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Models;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.ViewModels;
using Foundation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Ralmefen.SafeId.Authenticator.Mc.Services
{
    public class PlatformService : BasePlatformService
    {
        /// <summary>
        /// Returned unchanged by the Theme override.
        /// </summary>
        public Int32 MacTheme { get; set; }

        /// <summary>
        /// The argument of the current non-root page; NavigateToAsync sets it, and root navigation
        /// and ClearNavigationData reset it to null.
        /// </summary>
        public object LastNavigationObject { get; private set; }

        public Action<Type, Object> NavigationChangedCallback { get; set; }

        public Action<String, Guid> MenuClickCallback { get; set; }

        public Action<String, Guid> MyTokenMenuClickCallback { get; set; }

        public Action<String, Int32> UserDeviceMenuClickCallback { get; set; }

        public Action<String, String> UserIdentityMenuClickCallback { get; set; }

        public Action<String, Boolean> NoticationActionCallback { get; set; }

        public Action SyncClickCallback { get; set; }

        public Action OpenDeeplinkCallback { get; set; }

        public Action LockAppCallback { get; set; }

        public Action<string> ChangeTitleCallback { get; set; }

        public Action<Boolean> SetBackButtonVisibleCallback { get; set; }

        public Action<Boolean> SetHomeButtonVisibleCallback { get; set; }

        public Action<Boolean> SetSyncButtonVisibleCallback { get; set; }

        public Action<Boolean, List<string>> ControlMenuItemVisibilityCallback { get; set; }

        public Action LocalNavigationCallback { get; set; }

        public Action ToolbarBackButtonCallback { get; set; }

        /// <summary>
        /// The dialog callbacks are invoked without a null check, so each must be assigned before
        /// any alert, yes/no or information method runs, or the call throws NullReferenceException.
        /// </summary>
        public Action<String, String, String> ShowAlertDialogCallback { get; set; }

        public Action<String, String, Action<Boolean>, string, string> ShoYesNoDialogCallback { get; set; }

        /// <summary>
        /// The back stack, oldest first; the last element is the page now shown. Root navigation
        /// clears it entirely.
        /// </summary>
        private List<ViewStackItem> _viewStack;

        public PlatformService(ILocalDatabaseService localDatabaseService, ILoggerService loggerService) : base(localDatabaseService, loggerService)
        {
            _viewStack = new List<ViewStackItem>();
        }

        /// <summary>
        /// Resets state that belongs to the page being left: the back button is hidden and the
        /// toolbar-back and sync handlers are dropped, so each new page must install its own after
        /// navigation.
        /// </summary>
        public void ClearNavigationData()
        {
            SetBackButtonVisibleCallback?.Invoke(false);
            ToolbarBackButtonCallback = null;
            LastNavigationObject = null;
            SyncClickCallback = null;
        }

        /// <summary>
        /// Forwards straight to ControlMenuItemVisibilityCallback, which must be set, since it is
        /// invoked without a null check.
        /// </summary>
        public void ControlMenuItem(Boolean show, List<string> names)
        {
            ControlMenuItemVisibilityCallback.Invoke(show, names);
        }

        public override int Theme => MacTheme;

        /// <summary>
        /// Queues the action and returns at once, so code after this call may run before the action
        /// does.
        /// </summary>
        public override void BeginInvokeOnMainThread(Action action)
        {
            CoreFoundation.DispatchQueue.MainQueue.DispatchAsync(action);
        }

        /// <summary>
        /// The callback is called on the current thread with no OK text, and the returned task is
        /// already complete, so awaiting it yields no result from the dialog.
        /// </summary>
        public override Task DisplayAlert(string title, string message)
        {
            ShowAlertDialogCallback.Invoke(title, message, null);
            return Task.CompletedTask;
        }

        public override void DisplayAlertOnUI(string title, string message)
        {
            BeginInvokeOnMainThread(() => {
                ShowAlertDialogCallback.Invoke(title, message, null);
            });
        }

        /// <summary>
        /// The answer reaches the caller only through resultCallback, which is handed on to the
        /// dialog callback.
        /// </summary>
        public override void DisplayYesNo(string title, string message, Action<bool> resultCallback, string yesText = "Yes", string noText = "No")
        {
            ShoYesNoDialogCallback.Invoke(title, message, resultCallback, yesText, noText);
        }

        public override void DisplayYesNoOnUI(string title, string message, Action<bool> resultCallback, string yesText = "Yes", string noText = "No")
        {
            BeginInvokeOnMainThread(() => {
                ShoYesNoDialogCallback.Invoke(title, message, resultCallback, yesText, noText);
            });
        }

        public override bool IsAndroid()
        {
            return false;
        }

        public override bool IsIOS()
        {
            return false;
        }

        public override bool IsMac()
        {
            return true;
        }

        public override bool IsGTK()
        {
            return false;
        }

        public override bool IsTablet()
        {
            return true;
        }

        public override bool IsVirtual()
        {
            return false;
        }

        public override bool IsWPF()
        {
            return false;
        }

        public override bool IsUWP()
        {
            return false;
        }

        /// <summary>
        /// Pops one page. Example: the stack [TokenList, A, B] drops B, then shows A again with
        /// nostack true so that A is not pushed a second time, leaving [TokenList, A]. With fewer
        /// than two entries there is nothing beneath to return to, so it goes to
        /// TokenListViewModel.
        /// </summary>
        public async override Task NavigateFromAsync()
        {
            if(_viewStack.Count < 2)
            {
                await NavigateToAsync(typeof(TokenListViewModel));
            } else
            {
                _viewStack.Remove(_viewStack.Last());
                ClearNavigationData();
                ViewStackItem item = _viewStack.Last();
                await NavigateToAsync(item.Type, item.Obj, false, true);
            }
            
        }

        public override Task NavigateFromModalAsync()
        {
            return Task.CompletedTask;
        }

        public override Task NavigateToAsync(Type type, object obj = null, bool force = false, bool nostack = false)
        {
            // Key handlers, toolbar handlers and the back button of the previous page are cleared
            // before the target is shown, so none of them fire on the new page.
            KeyDownCallback = null;
            KeyUpCallback = null;
            ClearNavigationData();
            // TokenListViewModel and LoginAppViewModel are roots: they clear the back stack, the
            // last navigation object and TokenWaitingForPinUpdate, and obj is forced to null so
            // that neither the view nor the stack entry gets an argument.
            if(type == typeof(TokenListViewModel) || type == typeof(LoginAppViewModel))
            {
                _viewStack.Clear();
                LastNavigationObject = null;
                TokenWaitingForPinUpdate = null;
                obj = null;
            }
            else
            {
                LastNavigationObject = obj;
            }

            // nostack lets NavigateFromAsync show again an entry that is already on the stack
            // without adding it twice.
            if(!nostack)
                _viewStack.Add(new ViewStackItem() { Type = type, Obj = obj });

            // The view change itself happens in this callback; with none assigned, the stack and
            // state still update but nothing is shown. The returned task is already complete.
            NavigationChangedCallback?.Invoke(type, obj);

            return Task.CompletedTask;

        }

        /// <summary>
        /// Moves NavigateToAsync onto the main queue and returns before it runs, so the caller
        /// cannot await its completion.
        /// </summary>
        public override void NavigateToOnUI(Type type, object obj = null, bool force = false, bool nostack = false)
        {
            BeginInvokeOnMainThread(async () =>
            {
                await NavigateToAsync(type, obj, force, nostack);
            });
        }

        /// <summary>
        /// Null, empty or any text without "http" in it is ignored without notice; a URL starting
        /// with https opens in the default browser, while a mailto: string does nothing.
        /// </summary>
        public override Task OpenInBrowser(string url)
        {
            if (string.IsNullOrEmpty(url) || !url.Contains("http"))
            {
                return Task.CompletedTask;
            }
            AppKit.NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(url));
            return Task.CompletedTask;
        }

        public override void RemoveNotificatoin()
        {
        }

        public override void ShowInformationMessage(string title, string message)
        {
            ShowAlertDialogCallback.Invoke(title, message, null);
        }

        public override void ShowInformationMessageOnUI(string title, string message)
        {
            BeginInvokeOnMainThread(() => {
                ShowAlertDialogCallback.Invoke(title, message, null);
            });
        }

        /// <summary>
        /// ShowInformationMessage passes null as the third argument; this passes okText through to
        /// the dialog callback instead.
        /// </summary>
        public override void ShowInformationMessagePressit(string title, string message, string okText = "Ok")
        {
            ShowAlertDialogCallback.Invoke(title, message, okText);
        }

        public override void ShowInformationMessagePressitOnUI(string title, string message, string okText = "Ok")
        {
            BeginInvokeOnMainThread(() => {
                ShowAlertDialogCallback.Invoke(title, message, okText);
            });
        }
    }
}
