/*
 * Shows the tokens in grid mode: a hero card at the top, made of a circular progress graphic plus
 * either a logo or a colored tile with the issuer name, and a collection view of all tokens below
 * it. The controller mirrors the resolved view model through its PropertyChanged event. A new
 * token list rebuilds the grid data source and selects the first token, and that selection then
 * redraws the hero card and the menu. Menu clicks and the add button are forwarded as string keys
 * to the view model's toolbar command. The controller also owns the edit and PIN popups and a
 * copied-OTP toast that animates for three seconds.
 */
using System;

using AppKit;
using Foundation;
using CoreGraphics;
using CoreFoundation;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.ViewModels;
using Ralmefen.SafeId.Authenticator.Mc.DataSource;
using Ralmefen.SafeId.Authenticator.Mc.Services;
using Ralmefen.SafeId.Authenticator.Mc.Custom;
using System.ComponentModel;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Authenticator.Mc.Helpers;
using System.Collections.Generic;
using Ralmefen.SafeId.Authenticator.Mc.Views;
using Autofac;
using System.Linq;

namespace Ralmefen.SafeId.Authenticator.Mc
{
    public partial class GridTokenListViewController : NSViewController
    {
        private TokenHeroListViewModel _viewModel;
        private PlatformService _platformService;
        private CircleProgressHero _graphicView;
        ILoggerService _loggerService;
        /// <summary>
        /// Non-null only while a toast animation is running; ShowMessageView uses it as the guard
        /// against starting a second animation.
        /// </summary>
        private NSTimer _messageTimer;
        /// <summary>
        /// Reference point for the toast animation; every timer tick measures the elapsed time from
        /// here.
        /// </summary>
        private DateTime _startTime;
        TokenEditPopup _tokenEditPopup;
        PinVerifyPopup _pinVerifyPopup;

        #region Constructors

        // Called when created from unmanaged code
        public GridTokenListViewController(IntPtr handle) : base(handle)
        {
            // Casts to the concrete PlatformService, so a registration of any other
            // IPlatformService type throws here. The deeplink hook makes an opened deeplink reload
            // the token list.
            _platformService = (PlatformService)BaseAppNavigation.Resolve<IPlatformService>();
            _platformService.OpenDeeplinkCallback = OpenDeeplink;
            _viewModel = BaseAppNavigation.Resolve<TokenHeroListViewModel>();
            _loggerService = BaseAppNavigation.Resolve<ILoggerService>();
            // Creates the PIN popup only if none exists yet. ViewDidAppear replaces it with a
            // fresh instance each time the view appears.
            _viewModel.PinUnlockViewShowCallback = () =>
            {
                if (_pinVerifyPopup is null)
                    _pinVerifyPopup = new PinVerifyPopup(_viewModel.PinVerifyViewModel, View);
            };
            // Grid mode is set before the PropertyChanged subscription, so this assignment is not
            // routed through ViewModelPropertyChanged.
            _viewModel.IsGridMode = true;
            _viewModel.PropertyChanged += ViewModelPropertyChanged;
            _viewModel.UpdateToolbarCallback = UpdateMainMenu;
        }

        #endregion

        #region Override Methods

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            // Each appearance builds a new PIN popup bound to the current View, discarding any
            // earlier one.
            _pinVerifyPopup = new PinVerifyPopup(_viewModel.PinVerifyViewModel, View);

            // The hero graphic is built only on the first appearance; later appearances keep the
            // same instance and its constraints.
            if (_graphicView is null)
            {
                _graphicView = new CircleProgressHero();

                // Without this, AppKit would derive constraints from the autoresizing mask, and
                // they would conflict with the four edge constraints below.
                _graphicView.TranslatesAutoresizingMaskIntoConstraints = false;

                // Multiplier 1 and offset 0 on all four edges make the graphic fill
                // HeroCardContainer exactly.
                var constraintLeft = NSLayoutConstraint.Create(_graphicView, NSLayoutAttribute.Left, NSLayoutRelation.Equal, HeroCardContainer, NSLayoutAttribute.Left, 1, 0);
                var constraintTop = NSLayoutConstraint.Create(_graphicView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, HeroCardContainer, NSLayoutAttribute.Top, 1, 0);
                var constraintBottom = NSLayoutConstraint.Create(_graphicView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, HeroCardContainer, NSLayoutAttribute.Bottom, 1, 0);
                var constraintRight = NSLayoutConstraint.Create(_graphicView, NSLayoutAttribute.Right, NSLayoutRelation.Equal, HeroCardContainer, NSLayoutAttribute.Right, 1, 0);

                // Removes every existing child of the container, so the progress graphic becomes
                // its only subview.
                var subview = HeroCardContainer.Subviews;

                if (subview.Length > 0)
                    for (int subviewCounter = 0; subviewCounter < subview.Length; subviewCounter++)
                        subview[subviewCounter].RemoveFromSuperview();

                HeroCardContainer.AddSubview(_graphicView);
                HeroCardContainer.AddConstraints(new NSLayoutConstraint[] { constraintLeft, constraintRight, constraintTop, constraintBottom });
            }
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // The popup is built with null arguments. Its save and close actions come back through
            // EditPopupCallback.
            _tokenEditPopup = new TokenEditPopup(null, null, null);

            _tokenEditPopup.EditPopupActionCallback = EditPopupCallback;
            // Stores the view's width as it is at load time; later resizes do not update this
            // value.
            _platformService.AppWidth = (int)View.Frame.Width;

            BtnAddNewToken.Title = TextProvider.GetValue("your_first_token_account");
            LblNoTokens.StringValue = TextProvider.GetValue("tap_bellow_button_to_add_token");
            LblNoTokensTitle.StringValue = TextProvider.GetValue("dont_have_tokens_yet");

            ImageCustomView.WantsLayer = true;
            ImageCustomView.Layer.BackgroundColor = NSColorHelper.GetCardBackColor().CGColor;

            // The empty-state controls stay hidden until the view model reports NoItemsInList.
            BtnAddNewToken.Hidden = true;
            LblNoTokens.Hidden = true;
            LblNoTokensTitle.Hidden = true;

            _platformService.ChangeTitleCallback(TextProvider.GetValue("safeid"));
            // The menu list set here is replaced at the end of this method, when UpdateMainMenu
            // sends its own list.
            _platformService.ControlMenuItem(false, new List<string> { "gridmode" });

            // Assigning a delegate property replaces any handler set before, so menu clicks now
            // reach only MenuClicked.
            _platformService.MenuClickCallback = MenuClicked;

            // The constructor already subscribed to PropertyChanged, so the notifications raised
            // while loading update the grid, the selection and the empty state.
            _viewModel.LoadData(false);

            // The toast uses the inverse of the card colors and stays hidden until ShowMessageView
            // runs.
            MessageView.Hidden = true;
            MessageView.WantsLayer = true;
            MessageView.Layer.BackgroundColor = NSColorHelper.GetCardBackColorInverse().CGColor;
            MessageView.Layer.CornerRadius = ControlHelper.DefaultCornerRadius;
            LblToastMessage.TextColor = NSColorHelper.GetCardBackColor();

            UpdateMainMenu();
        }

        /// <summary>
        /// Handles only "save" and "close"; any other action string does nothing.
        /// </summary>
        private void EditPopupCallback(string action)
        {
            if (action == "save")
            {
                // The three text fields are copied into the view model before the command runs, so
                // the save command sees the edited values.
                _viewModel.EditTokenAccountName = _tokenEditPopup.TxtAccountName.StringValue;
                _viewModel.EditTokenOrganisationName = _tokenEditPopup.TxtOrganizationName.StringValue;
                _viewModel.EditTokenIssuer = _tokenEditPopup.TxtIssuer.StringValue;

                _viewModel.EditAccountCommand.Execute("save");
            }
            else if (action == "close")
            {
                _viewModel.EditAccountCommand.Execute("close");
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Unsubscribing stops the resolved view model from calling back into this controller
            // after it is disposed.
            _viewModel.PropertyChanged -= ViewModelPropertyChanged;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Dispatches on the property name; names not listed here are ignored.
        /// </summary>
        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case (nameof(TokenHeroListViewModel.TokenList)):
                    // A new data source is built on every list change. A tap maps the index back
                    // to the list item and selects it only if it has a Token.
                    var source = new TokenGridViewDataSource(_viewModel.TokenList, (index) =>
                    {
                        var item = _viewModel.TokenList[index];
                        if (item?.Token != null)
                            _viewModel.SelectedItem = item;
                    });

                    HeroCardCollectionView.DataSource = source;
                    HeroCardCollectionView.Delegate = new TokenGridViewDelegate();
                    HeroCardCollectionView.ReloadData();

                    // Selecting the first token triggers the SelectedItem case, which redraws the
                    // hero card. An empty list leaves the previous selection untouched.
                    if (_viewModel.TokenList.Count > 0)
                    {
                        _viewModel.SelectedItem = _viewModel.TokenList[0];
                    }
                    break;
                case (nameof(TokenHeroListViewModel.NoItemsInList)):
                    {
                        // An empty list hides the hero card and the grid and shows the add button
                        // and its labels; a non-empty list does the opposite.
                        HeroImageView.Image = null;
                        HeroCardContainer.Hidden = _viewModel.NoItemsInList;
                        CollectionViewContainer.Hidden = _viewModel.NoItemsInList;
                        BtnAddNewToken.Hidden = !_viewModel.NoItemsInList;
                        LblNoTokens.Hidden = !_viewModel.NoItemsInList;
                        LblNoTokensTitle.Hidden = !_viewModel.NoItemsInList;
                        break;
                    }
                case (nameof(TokenHeroListViewModel.EditTokenAccountName)):
                    {
                        // The null checks skip updates that arrive before the popup's text fields
                        // exist.
                        if (_tokenEditPopup?.TxtAccountName is not null)
                            _tokenEditPopup.TxtAccountName.StringValue = _viewModel.EditTokenAccountName ?? string.Empty;
                        break;
                    }
                case (nameof(TokenHeroListViewModel.EditTokenOrganisationName)):
                    {
                        if (_tokenEditPopup?.TxtOrganizationName is not null)
                            _tokenEditPopup.TxtOrganizationName.StringValue = _viewModel.EditTokenOrganisationName ?? string.Empty;
                        break;
                    }
                case (nameof(TokenHeroListViewModel.EditTokenIssuer)):
                    {
                        if (_tokenEditPopup?.TxtIssuer is not null)
                            _tokenEditPopup.TxtIssuer.StringValue = _viewModel.EditTokenIssuer ?? string.Empty;
                        break;
                    }
                case (nameof(TokenHeroListViewModel.EditVisible)):
                    {
                        // Showing the popup reloads all three fields and attaches the popup to
                        // View, logging any failure instead of throwing. Hiding it detaches the
                        // subview, and exceptions during removal are swallowed silently.
                        if (_viewModel.EditVisible)
                        {
                            try
                            {
                                _tokenEditPopup.TxtAccountName.StringValue = _viewModel.EditTokenAccountName ?? string.Empty;
                                _tokenEditPopup.TxtOrganizationName.StringValue = _viewModel.EditTokenOrganisationName ?? string.Empty;
                                _tokenEditPopup.TxtIssuer.StringValue = _viewModel.EditTokenIssuer ?? string.Empty;

                                _tokenEditPopup.AddToView(this.View);
                            }
                            catch (Exception ex)
                            {
                                _loggerService.Error("EditPopupFailed", ex);
                            }
                        }
                        else
                        {
                            try
                            {
                                _tokenEditPopup.SubView.RemoveFromSuperview();
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                        break;
                    }
                // nameof here yields "SelectedItem", the same string as the other cases would
                // produce.
                case (nameof(_viewModel.SelectedItem)):
                    if (_graphicView is not null)
                    {
                        _graphicView.Token = _viewModel.SelectedItem;
                    }

                    // Three cases: a non-empty logo name shows the logo with no title; otherwise a
                    // background color gives a colored tile titled with the issuer; otherwise the
                    // card is cleared.
                    if (_viewModel.SelectedItem?.Token?.Applogo is not null && !string.IsNullOrEmpty(_viewModel.SelectedItem?.Token?.Applogo))
                    {
                        LblTokenTitle.StringValue = string.Empty;
                        HeroImageView.WantsLayer = true;
                        HeroImageView.Layer.BackgroundColor = NSColorHelper.GetCardBackColor().CGColor;

                        // The returned image is shown at once. If the callback later delivers a
                        // non-null image, it replaces the first one on the main queue, since the
                        // callback may run off the UI thread.
                        HeroImageView.Image = ImageHelper.GetImageForName(_viewModel.SelectedItem.Token.Applogo, _viewModel.SelectedItem.Token.Id.ToString(), (NSImage image) =>
                        {
                            if (image is not null)
                                DispatchQueue.MainQueue.DispatchAsync(() =>
                                {
                                    HeroImageView.Image = image;
                                });
                        }, _loggerService);
                    }
                    else if (_viewModel?.SelectedItem?.Token?.BackgroundColor is not null)
                    {
                        HeroImageView.Image = null;
                        HeroImageView.WantsLayer = true;
                        // Both the tile color and the title color come from hex strings on the
                        // token.
                        HeroImageView.Layer.BackgroundColor = NSColorHelper.FromHex(_viewModel.SelectedItem.Token.BackgroundColor).CGColor;
                        LblTokenTitle.TextColor = NSColorHelper.FromHex(_viewModel.SelectedItem.Token.TextColor);
                        LblTokenTitle.StringValue = _viewModel.SelectedItem.Token?.Issuer ?? string.Empty;
                    }
                    else
                    {
                        LblTokenTitle.StringValue = string.Empty;
                        HeroImageView.Image = null;
                    }

                    // The empty-state visibility is refreshed here too, so a selection change also
                    // keeps the hero card, grid and add button consistent.
                    HeroCardContainer.Hidden = _viewModel.NoItemsInList;
                    CollectionViewContainer.Hidden = _viewModel.NoItemsInList;
                    BtnAddNewToken.Hidden = !_viewModel.NoItemsInList;
                    LblNoTokens.Hidden = !_viewModel.NoItemsInList;
                    LblNoTokensTitle.Hidden = !_viewModel.NoItemsInList;

                    break;
                case (nameof(TokenHeroListViewModel.ShowSnackBar)):
                    {
                        // The toast text is always the copied-OTP message, whatever triggered
                        // ShowSnackBar.
                        LblToastMessage.StringValue = TextProvider.GetValue("otp_copied");
                        ShowMessageView(_viewModel.ShowSnackBar);
                        break;
                    }
                case (nameof(TokenHeroListViewModel.IsBusy)):
                    {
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
        }

        /// <summary>
        /// The timer ticks every 33 ms, about 30 times a second. Before 0.3 s the height grows at
        /// 130 per second, e.g. 0.15 s gives 19.5. From 0.3 s to 2.7 s it stays at the last value,
        /// just under 39. After 2.7 s it shrinks as (3 - elapsed) * 130, e.g. 2.85 s gives 19.5.
        /// After 3 s the toast is hidden. A false argument, or a call while a toast is running,
        /// does nothing.
        /// </summary>
        private void ShowMessageView(bool show)
        {
            if (show && _messageTimer is null)
            {
                _startTime = DateTime.Now;
                MessageView.Hidden = false;
                MessageViewHeightConstraint.Constant = 0;
                _messageTimer = NSTimer.CreateRepeatingScheduledTimer(TimeSpan.FromMilliseconds(33), (timer) =>
                {
                    double elapsedTime = (DateTime.Now - _startTime).TotalSeconds;
                    if (elapsedTime > 3)
                    {
                        // Clearing the field lets the next ShowMessageView call start a new
                        // animation.
                        _messageTimer?.Invalidate();
                        _messageTimer = null;

                        DispatchQueue.MainQueue.DispatchAsync(() =>
                        {
                            MessageView.Hidden = true;
                        });
                    }
                    else if (elapsedTime < 0.3)
                    {
                        double height = elapsedTime * 130;
                        DispatchQueue.MainQueue.DispatchAsync(() =>
                        {
                            MessageViewHeightConstraint.Constant = (nfloat)height;
                        });
                    }
                    else if (elapsedTime > 2.7)
                    {
                        double height = (3 - elapsedTime) * 130;
                        DispatchQueue.MainQueue.DispatchAsync(() =>
                        {
                            MessageViewHeightConstraint.Constant = (nfloat)height;
                        });

                    }
                });
            }
        }


        #endregion

        private void OpenDeeplink()
        {
            // Reloads the whole list, which rebuilds the grid and reselects the first token.
            _viewModel.LoadData(false);
        }

        /// <summary>
        /// Returns early if the view model is not resolved yet.
        /// </summary>
        void UpdateMainMenu()
        {
            if (_viewModel is null)
                return;

            var menuItems = new List<string>();

            // "listmode" is always offered. View, edit and delete are offered only while a token
            // is selected, and lock only when locking is enabled.
            menuItems.Add("listmode");

            if (_viewModel.SelectedItem is not null)
            {
                menuItems.Add("view");
                menuItems.Add("edit");
                menuItems.Add("delete");
            }

            if (_viewModel.IsLockEnabled)
                menuItems.Add("lock");

            _platformService.ControlMenuItem(false, menuItems);
        }

        /// <summary>
        /// Each known key is passed to the toolbar command unchanged, and the command receives only
        /// the key, never the id. Unknown keys are ignored.
        /// </summary>
        private void MenuClicked(string menuItem, Guid id)
        {
            switch (menuItem)
            {
                case "listmode":
                    if (_viewModel.ToolbarItemCommand is not null)
                        _viewModel.ToolbarItemCommand.Execute("listmode");
                    break;
                case "gridmode":
                    if (_viewModel.ToolbarItemCommand is not null)
                        _viewModel.ToolbarItemCommand.Execute("gridmode");
                    break;
                case "addtoken":
                    if (_viewModel.ToolbarItemCommand is not null)
                        _viewModel.ToolbarItemCommand.Execute("addtoken");
                    break;
                case "lock":
                    if (_viewModel.ToolbarItemCommand is not null)
                        _viewModel.ToolbarItemCommand.Execute("lock");
                    break;
                case "view":
                    if (_viewModel.ToolbarItemCommand is not null)
                        _viewModel.ToolbarItemCommand.Execute("view");
                    break;
                case "edit":
                    if (_viewModel.ToolbarItemCommand is not null)
                        _viewModel.ToolbarItemCommand.Execute("edit");
                    break;
                case "delete":
                    if (_viewModel.ToolbarItemCommand is not null)
                        _viewModel.ToolbarItemCommand.Execute("delete");
                    break;
            }
        }

        partial void AddNewTokenClick(NSObject sender)
        {
            // The add button does the same as the "addtoken" menu item.
            _viewModel.ToolbarItemCommand?.Execute("addtoken");
        }
    }
}
