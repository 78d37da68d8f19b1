/*
 * Shows an edit form for the selected token of a token list view model that the platform service
 * handed over on navigation, and writes the edited account name, issuer and organisation back into
 * that token on save. The save itself runs through the view model's edit command, and this
 * controller only reacts to the view model's property changes: it closes when EditVisible turns
 * false, shows ErrorMessage and toggles the busy spinner from IsBusy. Closing always unsubscribes
 * from the view model, dismisses the sheet and pops the navigation stack, in that order.
 */
using AppKit;
using Ralmefen.SafeId.Authenticator.Mc.Helpers;
using Ralmefen.SafeId.Authenticator.Mc.Services;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.ViewModels;
using Foundation;
using System;
using System.ComponentModel;

namespace Ralmefen.SafeId.Authenticator.Mc
{
    /// <summary>
    /// Register exposes the class to the Objective-C runtime under this name, which is how the
    /// storyboard instantiates it with the native handle.
    /// </summary>
    [Register("TokenEditViewController")]
    public class TokenEditViewController : NSViewController
    {
        /// <summary>
        /// The list view model is shared with the screen that opened this one, so edits made here
        /// land in that list's selected item.
        /// </summary>
        private TokenListViewModel _viewModel;
        private PlatformService _platformService;

        /// <summary>
        /// The navigation object must be a TokenListViewModel with a SelectedItem, or the cast here
        /// or the field loading in ViewDidLoad fails.
        /// </summary>
        public TokenEditViewController(IntPtr handle) : base(handle)
        {
            _platformService = (PlatformService)BaseAppNavigation.Resolve<Base.Interfaces.IPlatformService>();
            _viewModel = (TokenListViewModel)_platformService.LastNavigationObject;
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        [Outlet]
        private AppKit.NSButton BtnClose { get; set; }

        [Outlet]
        private AppKit.NSButton BtnSave { get; set; }

        [Outlet]
        private NSProgressIndicator BusyIndicator { get; set; }

        [Outlet]
        private AppKit.NSTextField LblAccountName { get; set; }

        [Outlet]
        private AppKit.NSTextField LblErrorMessage { get; set; }

        [Outlet]
        private AppKit.NSTextField LblIssuer { get; set; }

        [Outlet]
        private AppKit.NSTextField LblOrganisation { get; set; }

        [Outlet]
        private AppKit.NSTextField TxtAccountName { get; set; }

        [Outlet]
        private AppKit.NSTextField TxtIssuer { get; set; }

        [Outlet]
        private AppKit.NSTextField TxtOrganisation { get; set; }

        public override void ViewDidLoad()
        {
            // Labels are localised through TextProvider keys; the error label starts empty and the
            // spinner hidden until the view model reports otherwise.
            base.ViewDidLoad();
            LblAccountName.StringValue = TextProvider.GetValue("account_name");
            LblOrganisation.StringValue = TextProvider.GetValue("organisation");
            LblIssuer.StringValue = TextProvider.GetValue("issuer");
            BtnSave.Title = TextProvider.GetValue("save");
            BtnClose.Title = TextProvider.GetValue("close");
            LblErrorMessage.StringValue = string.Empty;
            BusyIndicator.Hidden = true;

            ControlHelper.UpdateButtonStyle(BtnSave);
            // The extra true argument gives the close button a different style from the save
            // button.
            ControlHelper.UpdateButtonStyle(BtnClose, true);

            // Null token fields become empty strings because StringValue is given a string here
            // rather than a possible null.
            TxtAccountName.StringValue = _viewModel.SelectedItem.Token.AccountName ?? string.Empty;
            TxtIssuer.StringValue = _viewModel.SelectedItem.Token.Issuer ?? string.Empty;
            TxtOrganisation.StringValue = _viewModel.SelectedItem.Token.OrganisationName ?? string.Empty;
        }

        [Action("CloseClicked:")]
        private void CloseClicked(NSObject sender)
        {
            Exit();
        }

        /// <summary>
        /// Reached from the close button and from EditVisible turning false after a save.
        /// </summary>
        private async void Exit()
        {
            // Unsubscribing first stops later view-model changes from reaching this controller's
            // outlets after dismissal and from calling Exit again.
            _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            DismissController(this);
            await _platformService.NavigateFromAsync();
        }

        [Action("SaveClicked:")]
        private void SaveClicked(NSObject sender)
        {
            // The text is copied straight into the token object before the command runs, so the
            // command works on the edited values.
            _viewModel.SelectedItem.Token.AccountName = TxtAccountName.StringValue;
            _viewModel.SelectedItem.Token.Issuer = TxtIssuer.StringValue;
            _viewModel.SelectedItem.Token.OrganisationName = TxtOrganisation.StringValue;
            _viewModel.EditAccountCommand.Execute("save");
        }

        /// <summary>
        /// Only the three properties below affect this view; any other property name is ignored.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(_viewModel.EditVisible):
                    // EditVisible going false is how a completed save closes the form.
                    if (!_viewModel.EditVisible) Exit();
                    break;
                case nameof(_viewModel.ErrorMessage):
                    LblErrorMessage.StringValue = _viewModel.ErrorMessage;
                    break;
                case nameof(_viewModel.IsBusy):
                    BusyIndicator.Hidden = !_viewModel.IsBusy;
                    break;
            }
        }

        /// <summary>
        /// Each outlet is disposed and set to null, and the null checks skip any that were never
        /// connected or were already released.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (LblAccountName != null)
            {
                LblAccountName.Dispose();
                LblAccountName = null;
            }

            if (TxtAccountName != null)
            {
                TxtAccountName.Dispose();
                TxtAccountName = null;
            }

            if (LblOrganisation != null)
            {
                LblOrganisation.Dispose();
                LblOrganisation = null;
            }

            if (TxtOrganisation != null)
            {
                TxtOrganisation.Dispose();
                TxtOrganisation = null;
            }

            if (BtnSave != null)
            {
                BtnSave.Dispose();
                BtnSave = null;
            }

            if (BtnClose != null)
            {
                BtnClose.Dispose();
                BtnClose = null;
            }

            if (LblErrorMessage != null)
            {
                LblErrorMessage.Dispose();
                LblErrorMessage = null;
            }

            if (BusyIndicator != null)
            {
                BusyIndicator.Dispose();
                BusyIndicator = null;
            }

            if (LblIssuer != null)
            {
                LblIssuer.Dispose();
                LblIssuer = null;
            }

            if (TxtIssuer != null)
            {
                TxtIssuer.Dispose();
                TxtIssuer = null;
            }
        }
    }
}
