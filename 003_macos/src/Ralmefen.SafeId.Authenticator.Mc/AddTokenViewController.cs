/*
 * Backs the macOS screen for adding an authenticator token by binding text fields and buttons to
 * an AddTokenViewModel resolved from BaseAppNavigation. The constructor resolves the services and
 * subscribes to property changes before any view exists, and ViewDidLoad then styles the two
 * panels, sets localized texts and tab order, and finally loads data. The view model drives the UI
 * one way only: three named properties toggle panel visibility and error labels. In the other
 * direction, button actions copy the current field text into the view model and then execute one
 * of its commands.
 */
using Foundation;
using System;
using AppKit;
using Ralmefen.SafeId.Authenticator.Mc.Helpers;
using Ralmefen.SafeId.Authenticator.Mc.Services;
using Ralmefen.SafeId.Authenticator.Mc.Views;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.ViewModels;

namespace Ralmefen.SafeId.Authenticator.Mc
{
    public partial class AddTokenViewController : NSViewController
    {
        PinVerifyPopup _pinVerifyPopup;
        PlatformService _platformService;
        AddTokenViewModel _viewModel;

        public AddTokenViewController(IntPtr handle) : base(handle)
        {
            // Cast to the concrete PlatformService, so resolving any other IPlatformService
            // implementation throws InvalidCastException here.
            _platformService = (PlatformService)BaseAppNavigation.Resolve<IPlatformService>();
            _viewModel = BaseAppNavigation.Resolve<AddTokenViewModel>();
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;
            // Creates a popup only when none exists yet; ViewDidLoad assigns a new one
            // unconditionally, replacing any popup this callback made earlier.
            _viewModel.PinUnlockViewShowCallback = async () =>
            {
                if (_pinVerifyPopup == null)
                {
                    _pinVerifyPopup = new PinVerifyPopup(_viewModel.PinVerifyViewModel, View);
                }
            };
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            _pinVerifyPopup = new PinVerifyPopup(_viewModel.PinVerifyViewModel, View);

            // Both panels start hidden; afterwards their visibility is set only by
            // ViewModel_PropertyChanged.
            ViewManuallyAdd.Hidden = true;
            // The layer must be enabled before Layer is used for the background color and corner
            // radius.
            ViewManuallyAdd.WantsLayer = true;
            ViewManuallyAdd.Layer.BackgroundColor = NSColorHelper.GetSecondCardBackColor().CGColor;
            ViewManuallyAdd.Layer.CornerRadius = 10f;

            QRDecryptContainer.Hidden = true;
            QRDecryptContainer.WantsLayer = true;
            QRDecryptContainer.Layer.BackgroundColor = NSColorHelper.GetSecondCardBackColor().CGColor;
            QRDecryptContainer.Layer.CornerRadius = 10f;

            //texts
            LblAccountName.StringValue = TextProvider.GetValue("account_name");
            LblSerialNumber.StringValue = TextProvider.GetValue("serial");
            LblSecretKey.StringValue = TextProvider.GetValue("secret");
            LblFullUrl.StringValue = TextProvider.GetValue("full_url");
            LblUrlOr.StringValue = TextProvider.GetValue("or");
            LblQRDecryptTitle.StringValue = TextProvider.GetValue("please_enter_qr_decrypt_key");
            BtnDecryptQR.Title = TextProvider.GetValue("verify");
            BtnDecryptQRCancel.Title = TextProvider.GetValue("cancel");
            BtnAdd.Title = TextProvider.GetValue("save");
            BtnClose.Title = TextProvider.GetValue("close");
            BtnManuallyEnter.Title = TextProvider.GetValue("enter_code_manually");
            BtnScanQR.Title = TextProvider.GetValue("scan_qr_code");

            ControlHelper.UpdateButtonStyle(BtnAdd, false);
            ControlHelper.UpdateButtonStyle(BtnClose, true);
            ControlHelper.UpdateButtonStyle(BtnDecryptQR, false);
            ControlHelper.UpdateButtonStyle(BtnDecryptQRCancel, true);

            // Error labels start empty and are filled only when ErrorMessage changes.
            LblErrorMessage.StringValue = string.Empty;
            LblQRDecryptError.StringValue = string.Empty;

            // Tab order runs account name, serial, secret key, then full URL.
            TxtAccountName.NextKeyView = TxtSerialNumber;
            TxtSerialNumber.NextKeyView = TxtSecretKey;
            TxtSecretKey.NextKeyView = TxtManuallUrl;

            _platformService.ControlMenuItem(false, new System.Collections.Generic.List<string>());
            // Runs last so that any property change raised while loading finds the outlets already
            // configured.
            _viewModel.LoadData(false);
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            _viewModel.OnResume();
        }

        void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Names are compared as literal strings, including the spelling ShowManaulTokenDialog,
            // so renaming a view model property without updating its case silently stops that
            // update; other property names are ignored.
            switch (e.PropertyName)
            {
                case "ShowManaulTokenDialog":
                    // The manual panel and the two entry buttons are mutually exclusive: true
                    // shows the panel and hides both buttons, false does the reverse.
                    ViewManuallyAdd.Hidden = !_viewModel.ShowManaulTokenDialog;
                    BtnManuallyEnter.Hidden = _viewModel.ShowManaulTokenDialog;
                    BtnScanQR.Hidden = _viewModel.ShowManaulTokenDialog;
                    break;
                case "ErrorMessage":
                    // The same message goes to both labels, and null is shown as an empty string.
                    LblErrorMessage.StringValue = _viewModel.ErrorMessage ?? string.Empty;
                    LblQRDecryptError.StringValue = _viewModel.ErrorMessage ?? string.Empty;
                    break;
                case "DecryptCodePopupVisible":
                    QRDecryptContainer.Hidden = !_viewModel.DecryptCodePopupVisible;
                    break;
            }
        }

        partial void BtnAddClick(NSObject sender)
        {
            // Field values are copied only at click time, so the save command sees whatever text
            // is present when Save is pressed.
            _viewModel.AccountName = TxtAccountName.StringValue;
            _viewModel.SerialNumber = TxtSerialNumber.StringValue;
            _viewModel.SecretKey = TxtSecretKey.StringValue;
            _viewModel.ManualTokenValue = TxtManuallUrl.StringValue;
            _viewModel.SaveTokenCommand.Execute(null);
        }

        partial void BtnCloseClick(NSObject sender)
        {
            // The string argument selects the mode; "hide" here and "show" in
            // ShowManullyViewClick.
            _viewModel.ShowManualTokenDialogCommand.Execute("hide");
        }

        partial void DecryptQRCancelClick(NSObject sender)
        {
            _viewModel.CancelDecryptDialogCommand.Execute(null);
        }

        partial void DecryptQRClick(NSObject sender)
        {
            // The key from the secure field is copied before the apply command runs.
            _viewModel.DecryptKey = TxtQRDecrypt.StringValue;
            _viewModel.DecryptKeyApplyCommand.Execute(null);
        }

        partial void ScanQRCodeClick(NSObject sender)
        {
            _viewModel.ScanQRCommand.Execute(null);
        }

        partial void ShowManullyViewClick(NSObject sender)
        {
            _viewModel.ShowManualTokenDialogCommand.Execute("show");
        }
    }
}
