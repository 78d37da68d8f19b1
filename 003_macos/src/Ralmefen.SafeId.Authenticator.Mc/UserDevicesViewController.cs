/*
 * Shows the user's devices in a storyboard table and a detail card for a chosen device, with
 * close, mark-primary and delete buttons. The constructor resolves the platform service and the
 * view model, subscribes to changes and installs the sync, menu and toolbar callbacks. ViewDidLoad
 * styles and hides the card, sets button titles, clears the labels and starts loading. Each
 * UserDevices notification rebuilds the table's data source and delegate. Row selection and menu
 * commands go through the item's SelectItemCommand, while the card buttons run view model
 * commands.
 */
using Ralmefen.SafeId.Base.Extensions;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.ItemViewModels;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.ViewModels;
using Ralmefen.SafeId.Authenticator.Mc.DataSource;
using Ralmefen.SafeId.Authenticator.Mc.Services;
using System;
using System.ComponentModel;
using System.Linq;
using AppKit;
using Foundation;
using Ralmefen.SafeId.Authenticator.Mc.Helpers;

namespace Ralmefen.SafeId.Authenticator.Mc
{
    [Register("UserDevicesViewController")]
    public partial class UserDevicesViewController : NSViewController
    {
        UserDevicesListViewModel _viewModel;
        private PlatformService _platformService;

        public UserDevicesViewController(IntPtr handle) : base(handle)
        {
            _platformService = BaseAppNavigation.Resolve<IPlatformService>() as PlatformService;
            _viewModel = BaseAppNavigation.Resolve<UserDevicesListViewModel>();
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;
            _platformService.SyncClickCallback = () =>
            {
                _viewModel.LoadFromRemoteCommand.Execute();
            };
            // This menu callback identifies devices by an Int32 id, matched against item Id in
            // MenuClick.
            _platformService.UserDeviceMenuClickCallback = MenuClick;
            _viewModel.AddToolbarItemsCallback = UpdateToolbarItems;
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            BusyIndicator.Hidden = true;
            DeviceManageView.Hidden = true;
            // The view must be layer-backed before Layer is styled; otherwise Layer would not yet
            // exist.
            DeviceManageView.WantsLayer = true;
            DeviceManageView.Layer.BackgroundColor = NSColorHelper.GetSecondCardBackColor().CGColor;
            DeviceManageView.Layer.CornerRadius = 10;
            this.BtnClose.Title = TextProvider.GetValue("close");
            BtnMakePrimary.Title = TextProvider.GetValue("mark_as_primary");
            BtnDelete.Title = TextProvider.GetValue("delete");
            // Cleared until LastSyncTime and SelectedDevice notifications supply values.
            LblDeviceName.StringValue = string.Empty;
            LblSyncedTime.StringValue = string.Empty;
            _viewModel.LoadData();
        }

        private void UpdateToolbarItems(bool cloudAvailable)
        {
            if (cloudAvailable)
            {
                _platformService.SetSyncButtonVisibleCallback(true);
            }
        }
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "UserDevices":
                    // New data source and delegate objects are built over the current list on
                    // every notification.
                    var ds = new UserDeviceDataSource(_viewModel.UserDevicesList);
                    DevicesTableView.DataSource = ds;
                    DevicesTableView.Delegate = new UserDeviceListTableDelegate(_viewModel.UserDevicesList,
                        (item) =>
                    {
                        // Row selection runs the item's command without a parameter; MenuClick
                        // passes the command name instead.
                        item.SelectItemCommand.Execute();
                    });
                    break;
                case "IsBusy":
                    BusyIndicator.Hidden = !_viewModel.IsBusy;
                    break;
                case "LastSyncTime":
                    LblSyncedTime.StringValue = _viewModel.LastSyncTime ?? string.Empty;
                    break;
                case "DeviceManageVisible":
                    DeviceManageView.Hidden = !_viewModel.DeviceManageVisible;
                    break;
                case "SelectedDevice":
                    // A null selection returns early, leaving the previous device name on screen.
                    if (_viewModel.SelectedDevice == null) return;
                    LblDeviceName.StringValue = _viewModel.SelectedDevice.DeviceName;
                    break;
                default: break;
            }
        }
        private void MenuClick(string command, Int32 id)
        {
            // FirstOrDefault takes the first device with a matching id; an unknown id ends the
            // call with nothing run.
            var item = _viewModel.UserDevicesList.FirstOrDefault(i => i.Id == id);
            if (item == null) return;
            switch (command)
            {
                case "make_primary":
                    // The command name is forwarded as the parameter, so the item's command
                    // decides what to do.
                    item.SelectItemCommand.Execute("make_primary");
                    break;
                case "delete":
                    item.SelectItemCommand.Execute("delete");
                    break;
                default:
                    break;
            }
        }
        #region Actions
        /// <summary>
        /// These selectors are bound by name through the Action attribute; they act through view
        /// model commands, not through a specific item.
        /// </summary>
        [Action("CloseClick:")]
        private void CloseClick(NSObject sender)
        {
            _viewModel.CloseDeviceManageCommand.Execute();
        }
        [Action("DeleteClick:")]
        private void DeleteClick(NSObject sender)
        {
            _viewModel.DeleteDeviceCommand.Execute();
        }
        [Action("MakePrimaryClick:")]
        private void MakePrimaryClick(NSObject sender)
        {
            _viewModel.MakeDevicePrimaryCommand.Execute();
        }
        #endregion
    }
}
