/*
 * Shows the token list on macOS, with an empty-state prompt, a zoomed token card, a copied-OTP
 * toast, a busy spinner and an edit popup, all driven by a TokenListViewModel resolved from
 * BaseAppNavigation. The constructor wires platform-service callbacks for deeplinks and
 * notifications, and view-model callbacks for the pin overlay and the toolbar. ViewDidLoad builds
 * the popups, styles the layer-backed views, hosts a CircleProgressHero inside ZoomContainer,
 * routes menu clicks and starts the first LoadData. After that, PropertyChanged events from the
 * view model drive most view updates. Menu clicks and popup buttons go back into view-model
 * commands.
 */
using AppKit;
using Ralmefen.SafeId.Authenticator.Mc.Custom;
using Ralmefen.SafeId.Authenticator.Mc.DataSource;
using Ralmefen.SafeId.Authenticator.Mc.Helpers;
using Ralmefen.SafeId.Authenticator.Mc.Services;
using Ralmefen.SafeId.Authenticator.Mc.Views;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.ItemViewModels;
using Ralmefen.SafeId.Base.Models;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.ViewModels;
using Foundation;
using SkiaSharp.Views.Mac;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Ralmefen.SafeId.Authenticator.Mc;

/// <summary>
/// This class took the base of the list page which can be toggled as a hero list or hero grid list 
/// </summary>
[Register("TokenListViewController")]
public class TokenListViewController : NSViewController
{
    private TokenListViewModel _viewModel;
    private PlatformService _platformService;
    private CircleProgressHero _graphicView;
    private TokenEditPopup _tokenEditPopup;
    private PinVerifyPopup _pinVerifyPopup;
    /// <summary>
    /// Non-null only while the toast animation runs. ShowMessageView uses it as a guard so that
    /// overlapping toasts are dropped.
    /// </summary>
    private NSTimer _messageTimer;
    /// <summary>
    /// Time the current toast started; each timer tick measures the elapsed seconds from it.
    /// </summary>
    private DateTime _startTime;

    /// <summary>
    /// Constructor automatically called after NIB is loaded
    /// </summary>
    /// <param name="handle"></param>
    public TokenListViewController(nint handle) : base(handle)
    {
        // The cast to the concrete PlatformService throws InvalidCastException if the resolved
        // IPlatformService is some other type.
        _platformService = (PlatformService)BaseAppNavigation.Resolve<IPlatformService>();
        // A deeplink only reloads the data, with force set to false.
        _platformService.OpenDeeplinkCallback = OpenDeeplink;

        // Setup view model and services
        _viewModel = BaseAppNavigation.Resolve<TokenListViewModel>();
        // Wire up requests to show full screen pin unlock overlay
        _viewModel.PinUnlockViewShowCallback = () =>
        {
            // Builds a pin popup only if none exists yet. ViewDidLoad assigns a new one
            // regardless.
            _pinVerifyPopup ??= new PinVerifyPopup(_viewModel.PinVerifyViewModel, View);
        };
        // Removed again in Dispose, so the view model stops calling into this controller once it
        // is disposed.
        _viewModel.PropertyChanged += ViewModelPropertyChanged;
        _viewModel.UpdateToolbarCallback = UpdateMainMenu;

        // The command argument is ignored; only the force flag reaches LoadData.
        _platformService.NoticationActionCallback = (cmd, force) =>
        {
            _viewModel.LoadData(force);
        };
    }
    #region View Methods

    /// <summary>
    /// Called after controller's init and we have the View ready
    /// </summary>
    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        // Replaces any popup already created by the pin-unlock callback.
        _pinVerifyPopup = new PinVerifyPopup(_viewModel.PinVerifyViewModel, View);
        // Created with null arguments; its text fields are filled from the view model when
        // EditVisible becomes true.
        _tokenEditPopup = new TokenEditPopup(null, null, null);
        // Routes the popup's button actions to EditPopupCallback, which copies the field values
        // back into the view model.
        _tokenEditPopup.EditPopupActionCallback = EditPopupCallback;

        // Setup localised text
        BtnAddNewToken.Title = TextProvider.GetValue("your_first_token_account");
        LblNoTokens.StringValue = TextProvider.GetValue("tap_bellow_button_to_add_token");
        LblNoTokensTitle.StringValue = TextProvider.GetValue("dont_have_tokens_yet");

        // Hide warning items until model is populated
        BtnAddNewToken.Hidden = true;
        // These stay hidden until a NoItemsInList change decides between the table and the
        // empty-state prompt.
        LblNoTokens.Hidden = true;
        LblNoTokensTitle.Hidden = true;

        // The view must be layer-backed before Layer is used for the background colour and corner
        // radius.
        ZoomContainerCard.WantsLayer = true;
        ZoomContainerCard.Layer.BackgroundColor = NSColorHelper.GetSecondCardBackColor().CGColor;
        // The zoom card stays hidden until ZoomedItem becomes non-null.
        ZoomContainerCard.Hidden = true;
        ZoomContainerCard.Layer.CornerRadius = 10;

        // Builds and attaches the hero view only once, so a repeated call cannot stack a second
        // one into ZoomContainer.
        if (_graphicView == null)
        {
            _graphicView = new CircleProgressHero();

            // Ensure autolayout is handled by the view
            _graphicView.TranslatesAutoresizingMaskIntoConstraints = false;
            // Set the position and area of this child view to be the same as the parent
            var top = NSLayoutConstraint.Create(_graphicView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, ZoomContainer, NSLayoutAttribute.Top, 1, 0);
            // Each constraint has multiplier 1 and constant 0, so the hero view's edges match
            // ZoomContainer exactly.
            var leading = NSLayoutConstraint.Create(_graphicView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, ZoomContainer, NSLayoutAttribute.Leading, 1, 0);
            var bottom = NSLayoutConstraint.Create(_graphicView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, ZoomContainer, NSLayoutAttribute.Bottom, 1, 0);
            var trailing = NSLayoutConstraint.Create(_graphicView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, ZoomContainer, NSLayoutAttribute.Trailing, 1, 0);

            // clear existing view items; this is, existing sub-view
            foreach (var subview in ZoomContainer.Subviews)
            {
                // Removes any existing children, so the hero view becomes ZoomContainer's only
                // child.
                subview.RemoveFromSuperview();
            }

            // Insert the subview in the parent's view hierarchy
            ZoomContainer.AddSubview(_graphicView);
            // add the constraints
            ZoomContainer.AddConstraints(
            new[] { top, leading, bottom, trailing }
            );
        }

        // Window title
        _platformService.ChangeTitleCallback(TextProvider.GetValue("safeid"));
        _platformService.ControlMenuItem(false, new List<string> { "gridmode" });
        // Menu clicks from the platform service arrive in MenuClicked with a command name and an
        // optional token id.
        _platformService.MenuClickCallback = MenuClicked;

        // First load, not forced. The results come back through ViewModelPropertyChanged rather
        // than a return value.
        _viewModel.LoadData(false);

        // The toast starts hidden. Its colours are the inverse of the card colours so it stands
        // out over the list.
        MessageView.Hidden = true;
        MessageView.WantsLayer = true;
        MessageView.Layer.BackgroundColor = NSColorHelper.GetCardBackColorInverse().CGColor;
        MessageView.Layer.CornerRadius = ControlHelper.DefaultCornerRadius;
        LblToastMessage.TextColor = NSColorHelper.GetCardBackColor();

        // build main menu
        UpdateMainMenu();
    }

    /// <summary>
    /// Handles only "save" and "close"; any other action string is ignored.
    /// </summary>
    private void EditPopupCallback(string action)
    {
        switch (action)
        {
            case "save":
                // The three field values are copied into the view model before the save command
                // runs, so the command sees the edited text.
                _viewModel.EditTokenAccountName = _tokenEditPopup.TxtAccountName.StringValue;
                _viewModel.EditTokenOrganisationName = _tokenEditPopup.TxtOrganizationName.StringValue;
                _viewModel.EditTokenIssuer = _tokenEditPopup.TxtIssuer.StringValue;
                _viewModel.EditAccountCommand.Execute("save");
                break;
            case "close":
                _viewModel.EditAccountCommand.Execute("close");
                break;
        }
    }

    protected override void Dispose(bool disposing)
    {
        _viewModel.PropertyChanged -= ViewModelPropertyChanged;
        base.Dispose(disposing);
    }
    #endregion
    #region view models methods

    /// <summary>
    /// Watch for view model property changes
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(_viewModel.TokenList):
                // Each list change builds a fresh data source and delegate over the current
                // TokenList and assigns both to the table.
                var dataSource = new TokenListViewDataSource(_viewModel.TokenList);
                TokenTableView.DataSource = dataSource;
                TokenTableView.Delegate = new TokenListViewTableDelegate(_viewModel.TokenList);
                break;
            case nameof(_viewModel.NoItemsInList):
                // The table and the empty-state controls are shown oppositely. For example, when
                // NoItemsInList is true the table is hidden and the button and both labels are
                // shown.
                TableViewContainer.Hidden = _viewModel.NoItemsInList;
                BtnAddNewToken.Hidden = !_viewModel.NoItemsInList;
                LblNoTokens.Hidden = !_viewModel.NoItemsInList;
                LblNoTokensTitle.Hidden = !_viewModel.NoItemsInList;
                break;

            case nameof(_viewModel.ZoomedItem):
                // A non-null ZoomedItem shows the card and hands the token to the hero view; null
                // hides the card.
                if (_viewModel.ZoomedItem != null)
                {
                    ZoomContainerCard.Hidden = false;
                    if (_graphicView != null)
                    {
                        _graphicView.Token = _viewModel.ZoomedItem;
                    }
                }
                else
                {
                    ZoomContainerCard.Hidden = true;
                }
                break;
            case nameof(_viewModel.EditTokenAccountName):
                // The null-conditional checks skip the update when the popup or its field is not
                // available.
                if (_tokenEditPopup?.TxtAccountName != null)
                {
                    _tokenEditPopup.TxtAccountName.StringValue = _viewModel.EditTokenAccountName ?? string.Empty;
                }
                break;
            case nameof(_viewModel.EditTokenOrganisationName):
                if (_tokenEditPopup?.TxtOrganizationName != null)
                {
                    _tokenEditPopup.TxtOrganizationName.StringValue = _viewModel.EditTokenOrganisationName ?? string.Empty;
                }
                break;
            case nameof(_viewModel.EditTokenIssuer):
                if (_tokenEditPopup?.TxtIssuer != null)
                {
                    _tokenEditPopup.TxtIssuer.StringValue = _viewModel.EditTokenIssuer ?? string.Empty;
                }
                break;
            case nameof(_viewModel.EditVisible):
                // When the popup opens, all three fields are refreshed from the view model before
                // it is added to the view, so it opens with current values. Any failure is logged
                // under "EditPopupFailed".
                if (_viewModel.EditVisible)
                {
                    try
                    {
                        _tokenEditPopup.TxtAccountName.StringValue = _viewModel.EditTokenAccountName ?? string.Empty;
                        _tokenEditPopup.TxtOrganizationName.StringValue = _viewModel.EditTokenOrganisationName ?? string.Empty;
                        _tokenEditPopup.TxtIssuer.StringValue = _viewModel.EditTokenIssuer ?? string.Empty;
                        _tokenEditPopup.AddToView(View);
                    }
                    catch (Exception ex)
                    {
                        BaseAppNavigation.Resolve<ILoggerService>().Error("EditPopupFailed", ex);
                    }
                }
                else
                {
                    // hide the popup, we can just remove it
                    try
                    {
                        // Closing only detaches the popup's SubView; any exception here is
                        // ignored.
                        _tokenEditPopup.SubView.RemoveFromSuperview();
                    }
                    catch (Exception)
                    {
                    }
                }
                break;
            case nameof(_viewModel.ShowSnackBar):
                // The message is always the "otp_copied" text; ShowMessageView does nothing when
                // the flag is false.
                LblToastMessage.StringValue = TextProvider.GetValue("otp_copied");
                ShowMessageView(_viewModel.ShowSnackBar);
                break;
            case nameof(_viewModel.IsBusy):
                // The spinner is shown and animated only while the view model reports busy.
                if (_viewModel.IsBusy)
                {
                    BusyIndicator.Hidden = false;
                    BusyIndicator.StartAnimation(null);
                }
                else
                {
                    BusyIndicator.Hidden = true;
                    BusyIndicator.StopAnimation(null);
                }
                break;
        }

    }
    /// <summary>
    /// Animates the toast through its height constraint on a timer that ticks about every 33 ms.
    /// Over the first 0.3 s the height grows at 130 per second, for example 19.5 at 0.15 s. It then
    /// holds until 2.7 s and shrinks at the same rate, for example 19.5 at 2.85 s. After 3 s the
    /// timer stops and the view is hidden.
    /// </summary>
    private void ShowMessageView(bool show)
    {
        // A false request, or a request while a toast is still animating, returns without doing
        // anything.
        if (show == false || _messageTimer != null)
        {
            return;
        }
        _startTime = DateTime.Now;
        MessageView.Hidden = false;
        // Starts from zero height so the toast grows in rather than appearing at full size.
        MessageViewHeightConstraint.Constant = 0;
        _messageTimer = NSTimer.CreateRepeatingScheduledTimer(TimeSpan.FromSeconds(0.033), (t) =>
        {
            var totalSeconds = (DateTime.Now - _startTime).TotalSeconds;
            if (totalSeconds > 3)
            {
                // The timer is cleared before hiding, so the next ShowMessageView call can start a
                // new toast.
                _messageTimer?.Invalidate();
                _messageTimer = null;
                CoreFoundation.DispatchQueue.MainQueue.DispatchAsync(() => MessageView.Hidden = true);
                return;
            }
            if (totalSeconds < 0.3)
            {
                var height = totalSeconds * 130;
                // UI changes are dispatched to the main queue from the timer callback.
                CoreFoundation.DispatchQueue.MainQueue.DispatchAsync(() => MessageViewHeightConstraint.Constant = (nfloat)height);
                return;
            }

            // Between 0.3 s and 2.7 s no branch runs, so the height stays at the last value set
            // while growing.
            if (totalSeconds > 2.7d)
            {
                var height = (3d - totalSeconds) * 130;
                CoreFoundation.DispatchQueue.MainQueue.DispatchAsync(() => MessageViewHeightConstraint.Constant = (nfloat)height);
            }
        });
    }

    /// <summary>
    /// Handle callback requests from the platform service to handle the event triggered by a deeplink invocation
    /// </summary>
    private void OpenDeeplink()
    {
        _viewModel.LoadData(false);
    }


    /// <summary>
    /// Handle adding the menu items
    /// </summary>
    private void UpdateMainMenu()
    {
        // Returns early if the view model is not yet set.
        if (_viewModel is null)
        {
            return;
        }
        List<string> items = new();
        // The hero-list view model offers "listmode", plus view, edit and delete only while an
        // item is selected. Any other view model offers "gridmode" instead.
        if (_viewModel is TokenHeroListViewModel)
        {
            items.Add("listmode");
            if (_viewModel.SelectedItem != null)
            {
                items.Add("view");
                items.Add("edit");
                items.Add("delete");
            }
        }
        else
        {
            items.Add("gridmode");
        }

        // The explicit comparison with true adds "lock" only when lock is enabled.
        if (_viewModel.IsLockEnabled == true)
        {
            items.Add("lock");
        }

        _platformService.ControlMenuItem(false, items);
    }

    /// <summary>
    /// Menu item clicked
    /// </summary>
    /// <param name="menuItem"></param>
    /// <param name="id"></param>
    private void MenuClicked(string menuItem, Guid id)
    {
        // Guid.Empty means the click is not about a specific token. Any other id must match
        // exactly one token in TokenList. An unknown id drops the click entirely, and
        // SingleOrDefault throws if two tokens share the id.
        TokenDisplayItem item = null;
        if (id != Guid.Empty)
        {
            item = _viewModel.TokenList.SingleOrDefault(i => i.Token?.Id == id);
            if (item == null)
            {
                return;
            }
        }
        switch (menuItem)
        {
            case "listmode":
                // The toolbar command is invoked null-conditionally, so nothing happens if the
                // view model has not set it.
                _viewModel.ToolbarItemCommand?.Execute("listmode");
                break;
            case "gridmode":
                _viewModel.ToolbarItemCommand?.Execute("gridmode");
                break;

            case "addtoken":
                _viewModel.ToolbarItemCommand?.Execute("addtoken");
                break;

            case "lock":
                _viewModel.ToolbarItemCommand?.Execute("lock");
                break;

            case "view":
                // With a target token, the item's own command runs and the method returns;
                // otherwise the toolbar command acts on the view model.
                if (item != null)
                {
                    item.ViewItemCommand.Execute(null);
                    return;
                }
                _viewModel.ToolbarItemCommand?.Execute("view");
                break;
            case "edit":
                if (item != null)
                {
                    item.EditItemCommand.Execute(null);
                    return;
                }
                _viewModel.ToolbarItemCommand?.Execute("edit");
                break;
            case "delete":

                if (item != null)
                {
                    item.DeleteItemCommand.Execute(null);
                    return;
                }
                _viewModel.ToolbarItemCommand?.Execute("delete");
                break;

            case "zoom":
                // only applicable to the Grid display, not the OTP MAC style
                if (item != null)
                {
                    // Without a target token, "zoom" does nothing.
                    item.OtpMagnifierRequired.Execute(null);
                }
                break;
        }
    }

    #endregion

    #region Form Properties
    /// <summary>
    /// Outlets are connected by name when the NIB loads.
    /// </summary>
    [Outlet]
    NSButton BtnAddNewToken { get; set; }

    [Outlet]
    NSProgressIndicator BusyIndicator { get; set; }

    [Outlet]
    NSTextField LblNoTokens { get; set; }

    [Outlet]
    NSTextField LblNoTokensTitle { get; set; }

    [Outlet]
    NSTextField LblToastMessage { get; set; }

    [Outlet]
    NSView MessageView { get; set; }

    [Outlet]
    NSLayoutConstraint MessageViewHeightConstraint { get; set; }

    [Outlet]
    NSScrollView TableViewContainer { get; set; }

    [Outlet]
    NSTableView TokenTableView { get; set; }

    [Outlet]
    NSView ZoomContainer { get; set; }

    [Outlet]
    NSView ZoomContainerCard { get; set; }

    #endregion
    #region IBActions
    [Action("AddNewTokenClicked:")]
    void AddNewTokenClicked(NSObject sender)
    {
        // Same path as the "addtoken" menu command.
        _viewModel.ToolbarItemCommand?.Execute("addtoken");
    }

    [Action("ZoomViewClose:")]
    void ZoomViewClose(NSObject sender)
    {
        // The card itself is hidden by the ZoomedItem handler when the view model sets ZoomedItem
        // to null.
        _viewModel.HideZoomCommand.Execute(null);
    }

    #endregion

    /// <summary>
    /// Disposes each outlet and sets it to null. The null checks make a repeated call harmless.
    /// </summary>
    void ReleaseDesignerOutlets()
    {
        if (BtnAddNewToken != null)
        {
            BtnAddNewToken.Dispose();
            BtnAddNewToken = null;
        }

        if (LblNoTokens != null)
        {
            LblNoTokens.Dispose();
            LblNoTokens = null;
        }

        if (LblNoTokensTitle != null)
        {
            LblNoTokensTitle.Dispose();
            LblNoTokensTitle = null;
        }

        if (LblToastMessage != null)
        {
            LblToastMessage.Dispose();
            LblToastMessage = null;
        }

        if (MessageView != null)
        {
            MessageView.Dispose();
            MessageView = null;
        }

        if (MessageViewHeightConstraint != null)
        {
            MessageViewHeightConstraint.Dispose();
            MessageViewHeightConstraint = null;
        }

        if (TableViewContainer != null)
        {
            TableViewContainer.Dispose();
            TableViewContainer = null;
        }

        if (TokenTableView != null)
        {
            TokenTableView.Dispose();
            TokenTableView = null;
        }

        if (ZoomContainer != null)
        {
            ZoomContainer.Dispose();
            ZoomContainer = null;
        }

        if (ZoomContainerCard != null)
        {
            ZoomContainerCard.Dispose();
            ZoomContainerCard = null;
        }

        if (BusyIndicator != null)
        {
            BusyIndicator.Dispose();
            BusyIndicator = null;
        }
    }
}
