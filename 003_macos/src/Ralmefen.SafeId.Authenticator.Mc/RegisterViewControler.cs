/*
 * Drives the screen where the user either creates a PIN or goes on into the app without one,
 * binding AppKit outlets to a resolved RegisterAppViewModel. The constructor resolves the view
 * model and the platform service and subscribes to PropertyChanged. ViewDidLoad then calls Init
 * and fills the labels and buttons with localized text. Button actions copy field values, or pass
 * a "show" or "hide" argument, into the view model's commands, and ViewModelPropertyChanged copies
 * the view model's error, PIN, busy and visibility properties back into the controls. Dispose
 * removes the subscription.
 */
using System;

using AppKit;
using Foundation;
using System.ComponentModel;
using Ralmefen.SafeId.Base.ViewModels;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Authenticator.Mc.Helpers;

namespace Ralmefen.SafeId.Authenticator.Mc
{
	public partial class RegisterViewControler : NSViewController
	{
        /// <summary>
        /// Resolved and subscribed in the constructor, so the PropertyChanged handler is already
        /// attached when ViewDidLoad calls Init.
        /// </summary>
        RegisterAppViewModel _viewModel;
        /// <summary>
        /// Cast to the concrete Services.PlatformService; the cast throws if the registered
        /// IPlatformService is a different type.
        /// </summary>
        Services.PlatformService _platformService;
        public RegisterViewControler(IntPtr handle) : base(handle)
		{
            _platformService = (Services.PlatformService)BaseAppNavigation.Resolve<Base.Interfaces.IPlatformService>();
            _viewModel = BaseAppNavigation.Resolve<RegisterAppViewModel>();
            _viewModel.PropertyChanged += ViewModelPropertyChanged;
        }
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            _platformService.ControlMenuItem(false,new System.Collections.Generic.List<string>());
            // The focus callback is given an empty body, so it does nothing on this screen; it is
            // set before Init runs.
            _viewModel.FocusPinCallback = () =>
            {
            };
            _viewModel.Init();
            // The screen opens on the initial choice panel; the CreatePinVisible case below later
            // switches between the two containers.
            InitViewContainer.Hidden = false;
            PinContainer.Hidden = true;
            this.ImgLogo.Image = ImageHelper.GetThemeImage("ic_safeid");
            this.LblTitle.StringValue = TextProvider.GetValue("app_name");
            this.LblPin.StringValue = TextProvider.GetValue("enter_pin");
            this.LblConfirmPinTitle.StringValue = TextProvider.GetValue("confirm_pin");
            BtnRegister.Title = TextProvider.GetValue("createpin_title");
            BtnContinueToApp.Title = TextProvider.GetValue("continuewihout_pin");
            ControlHelper.UpdateButtonStyle(BtnRegister, false);
            ControlHelper.UpdateButtonStyle(BtnContinueToApp, true);
            this.LblErrorMessage.StringValue = string.Empty;
            this.BusyIndicator.Hidden = true;
            this.LblPinSetupMsg.StringValue = TextProvider.GetValue("createpin_initial_msg");
            BtnCancel.Title = TextProvider.GetValue("cancel");
            BtnShowPinView.Title = TextProvider.GetValue("createpin_title");
            ControlHelper.UpdateButtonStyle(BtnCancel, true);
            ControlHelper.UpdateButtonStyle(BtnShowPinView, false);
            // Tab from the PIN field moves focus to the confirm field.
            this.TxtPin.NextKeyView = this.TxtConfirmPin;
            _platformService.ChangeTitleCallback(TextProvider.GetValue("register"));
        }

        protected override void Dispose(bool disposing)
        {
            // Detaches the handler from the resolved view model, so later property changes no
            // longer reach this controller's outlets.
            _viewModel.PropertyChanged -= ViewModelPropertyChanged;
            base.Dispose(disposing);
        }

        void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {

                case nameof(_viewModel.ErrorMessage):
                    this.LblErrorMessage.StringValue = _viewModel.ErrorMessage;
                    break;
                case nameof(_viewModel.Pin):
                    this.TxtPin.StringValue = _viewModel.Pin.Value;
                    break;
                case nameof(_viewModel.ConfirmPin):
                    this.TxtConfirmPin.StringValue = _viewModel.ConfirmPin.Value;
                    break;
                case nameof(_viewModel.IsBusy):
                    // Hidden follows IsBusy; animation is started only when IsBusy becomes true.
                    BusyIndicator.Hidden = !_viewModel.IsBusy;
                    if (_viewModel.IsBusy)
                    {
                        this.BusyIndicator.StartAnimation(null);
                    }
                    break;

                case nameof(_viewModel.CreatePinVisible):
                    // The containers are kept mutually exclusive: true shows PinContainer and
                    // hides InitViewContainer, false does the reverse.
                    InitViewContainer.Hidden = _viewModel.CreatePinVisible;
                    PinContainer.Hidden = !_viewModel.CreatePinVisible;
                    break;
            }
        }

        partial void ConfirmPINActivated(Foundation.NSObject sender)
        {
        }

        partial void ContinueToApp(Foundation.NSObject sender)
        {
            _viewModel.ContinueWithoutPinCommand.Execute(null);
        }

        partial void PinCancelClicked(Foundation.NSObject sender)
        {
            // The string argument is the only thing that tells the command which way to go.
            // Container visibility changes only through the CreatePinVisible case in
            // ViewModelPropertyChanged.
            _viewModel.ControlCreatePinCommand.Execute("hide");
        }

        partial void RegisterClick(Foundation.NSObject sender)
        {
            // Field text is copied into the view model before the command runs, so the command
            // sees what is currently typed rather than older values.
            _viewModel.Pin.Value = this.TxtPin.StringValue;
            _viewModel.ConfirmPin.Value = this.TxtConfirmPin.StringValue;
            _viewModel.CreatePinCommand.Execute(null);
        }

        partial void ShowPinViewClicked(Foundation.NSObject sender)
        {
            _viewModel.ControlCreatePinCommand.Execute("show");
        }
    }
}
