/*
 * Shows the signed-in user's devices and lets the user delete one or make one primary.
 * LoadDataAsync builds the list from JSON cached in the local database and calls LoadFromRemote
 * when nothing is cached. LoadFromRemote first asks the API for the primary device id, then
 * fetches the devices, caches them with a sync time and rebuilds the list. Deleting and making
 * primary both act on _selectedDevice, which SelectItem sets when an item calls back. After the
 * server accepts either change, the cached list is rewritten so later local loads show it without
 * a refetch.
 */
using Ralmefen.SafeID.Common.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Ralmefen.SafeId.Base.Database;
using Ralmefen.SafeId.Base.Helpers;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.ItemViewModels;
using Ralmefen.SafeId.Base.Models;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.Utils;
using Newtonsoft.Json;

namespace Ralmefen.SafeId.Base.ViewModels
{
    /// <summary>
    /// Passes "UserDeviceListVM" to the base constructor along with the logger and platform
    /// services.
    /// </summary>
    public class UserDevicesListViewModel : HomeNavBaseViewModel
    {
        #region Fields

        private readonly ILocalDatabaseService _localDatabaseService;
        private readonly IRestService _restService;
        private readonly ITokenSyncService _tokenSyncService;
        private readonly ICacheDataService _cacheDataService;

        /// <summary>
        /// Backs DeviceManageVisible; only the close command and a successful delete or
        /// make-primary set it to false here.
        /// </summary>
        private bool _deviceManageVisible;
        /// <summary>
        /// Shared target of DeleteItem and MakePrimaryDevice; both return at once while it is null.
        /// </summary>
        private DeviceItemViewModel _selectedDevice;
        /// <summary>
        /// Replaced with a new list on every load, sorted by most recent LastActiveTime first;
        /// delete removes from it in place.
        /// </summary>
        private List<DeviceItemViewModel> _userDevices = new List<DeviceItemViewModel>();

        #endregion

        public UserDevicesListViewModel(
            ILoggerService loggerService,
            ILocalDatabaseService localDatabaseService,
            IRestService restService,
            ITokenSyncService tokenSyncService,
            ICacheDataService cacheDataService,
            IPlatformService platformService)
            : base(loggerService,
                platformService, "UserDeviceListVM")
        {
            _localDatabaseService = localDatabaseService;
            _restService = restService;
            _tokenSyncService = tokenSyncService;
            _cacheDataService = cacheDataService;

            DeleteDeviceCommand = new ActionCommand(DeleteItem);
            // Clearing the selection means a later delete or make-primary call does nothing until
            // another item is selected.
            CloseDeviceManageCommand = new ActionCommand(() =>
            {
                DeviceManageVisible = false;
                SelectedDevice = null;
            });
            MakeDevicePrimaryCommand = new ActionCommand(MakePrimaryDevice);
            // Lets the view force a server refresh even when a cached list exists.
            LoadFromRemoteCommand = new AsyncCommand(LoadFromRemote);
        }

        #region Properties

        public bool DeviceManageVisible
        {
            get
            {
                return _deviceManageVisible;
            }
            set
            {
                _deviceManageVisible = value;
                OnPropertyChanged(nameof(DeviceManageVisible));
            }
        }

        public DeviceItemViewModel SelectedDevice
        {
            get
            {
                return _selectedDevice;
            }
            set
            {
                _selectedDevice = value;
                OnPropertyChanged(nameof(SelectedDevice));
            }
        }

        /// <summary>
        /// Has no change notification of its own, so both loaders raise OnPropertyChanged for it on
        /// the main thread after setting it.
        /// </summary>
        public string LastSyncTime { get; set; }

        /// <summary>
        /// Callback action for adding toolbar items
        /// </summary>
        public Action<bool> AddToolbarItemsCallback { get; set; }

        #endregion

        #region Commands

        public ICommand LoadFromRemoteCommand { get; private set; }

        public ICommand CloseDeviceManageCommand { get; private set; }

        public ICommand MakeDevicePrimaryCommand { get; private set; }

        public ICommand DeleteDeviceCommand { get; private set; }

        #endregion

        #region Properties

        /// <summary>
        /// Returns the live list rather than a copy, so callers see deletions and IsPrimary changes
        /// immediately.
        /// </summary>
        public List<DeviceItemViewModel> UserDevicesList
        {
            get
            {
                return _userDevices;
            }
        }

        /// <summary>
        /// Gets the device list observable.
        /// </summary>
        /// <value>The device list observable.</value>
        public ObservableCollection<DeviceItemViewModel> UserDevices
        {
            get
            {
                // Builds a new collection on every read, so the view only sees changes to
                // _userDevices after OnPropertyChanged(nameof(UserDevices)) is raised.
                return new ObservableCollection<DeviceItemViewModel>(_userDevices);
            }
        }

        #endregion

        #region Override Methods

        /// <summary>
        /// Returns true when there is no cached user or when the list came from the cache, and
        /// false when it fell back to LoadFromRemote.
        /// </summary>
        protected override async Task<bool> LoadDataAsync(bool force = false)
        {
            var userAccount = await _cacheDataService.GetUser();
            if (userAccount == null)
            {
                // With no cached user it refreshes the local user through the token sync service
                // and hides the toolbar items, without loading any devices.
                await _tokenSyncService.GetLocalUser(true);
                PlatformService.BeginInvokeOnMainThread(() =>
                {
                    // Invoked without a null check, so AddToolbarItemsCallback must be assigned
                    // before data loads.
                    AddToolbarItemsCallback(false);
                });
                return true;
            }

            PlatformService.BeginInvokeOnMainThread(() =>
            {
                AddToolbarItemsCallback(true);
            });

            // load device list
            var deviceListRecord = await _localDatabaseService.GetKeyValueAsync(DbConstants.RemoteDeviceListKey);
            // A missing record and an empty stored value both count as no cache.
            if (string.IsNullOrEmpty(deviceListRecord?.Value))
            {
                await LoadFromRemote();
                return false;
            }

            var cachedDevices = JsonConvert.DeserializeObject<RemoteCacheItem<UserDevice>>(deviceListRecord.Value);
            // Marks the entry whose Id equals the account's DeviceId as current. Sorting
            // descending on a nullable time puts nulls last: times 12:00, null, 10:00 become
            // 12:00, 10:00, null.
            _userDevices = cachedDevices.Data.Select(i => new DeviceItemViewModel(i, SelectItem) { IsCurrentDevice = i.Id == userAccount.DeviceId })
                .OrderByDescending(i => i.Device?.LastActiveTime).ToList();
            // Uses the stored SyncedTime, which delete and make-primary also reset to now when
            // they rewrite the cache.
            LastSyncTime = StringHelper.GetFormattedSyncTime(cachedDevices.SyncedTime);

            PlatformService.BeginInvokeOnMainThread(() =>
            {
                OnPropertyChanged(nameof(LastSyncTime));
                OnPropertyChanged(nameof(UserDevices));
                // Ends the busy state here; this path never sets IsBusy to true itself.
                IsBusy = false;
            });

            return true;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Makes two requests in order: the primary-device check runs first, and a failure there
        /// stops before the device list is fetched.
        /// </summary>
        private async Task LoadFromRemote()
        {
            PlatformService.BeginInvokeOnMainThread(() =>
            {
                IsBusy = true;
            });

            // Read once and reused to mark the current device; it is dereferenced below without a
            // null check.
            var userAccount = await _cacheDataService.GetUser();

            // verify primary device
            using (CancellationTokenSource timeOutToken = new CancellationTokenSource())
            {
                var primaryDeviceResult = await _restService
                    .Get<Response<int>>(SettingsProvider.SafeIdApi, "UserDevices/PrimaryDevice", timeOutToken.Token);

                // Counts a missing body or a non-zero ErrorCode as failure. Only an Unauthorize
                // code also alerts the user and wipes remote data, the saved server user and the
                // token list; other failures just end the busy state.
                if (primaryDeviceResult.Data == null || primaryDeviceResult.Data.ErrorCode != 0)
                {
                    if (primaryDeviceResult.Code == Constants.Unauthorize)
                    {
                        PlatformService.DisplayAlertOnUI(TextProvider.GetValue("warning"), TextProvider.GetValue("device_not_recognize"));
                        await _cacheDataService.CleanRemoteDataOnUnauthorize();

                        // clear all account data
                        await _cacheDataService.SaveKeyValue(DbConstants.DnServerUserKey, null, true, 0L);
                        await _cacheDataService.SaveKeyValue(DbConstants.DnRemoteTokensListKey, null, true, 0L);
                    }

                    // stop busy activity
                    PlatformService.BeginInvokeOnMainThread(() =>
                    {
                        IsBusy = false;
                    });
                    return;
                }

                // Saves the user only when the server's primary id differs from the cached one.
                if (userAccount.PrimaryDeviceId != primaryDeviceResult.Data.Data)
                {
                    userAccount.PrimaryDeviceId = primaryDeviceResult.Data.Data;
                    await _cacheDataService.SaveKeyValue(DbConstants.DnServerUserKey, JsonConvert.SerializeObject(userAccount), false, 0L).ConfigureAwait(true);
                }
            }

            using (CancellationTokenSource timeOutToken = new CancellationTokenSource())
            {
                var deviceResult = await _restService
                    .Get<List<UserDevice>>(SettingsProvider.SafeIdApi, "UserDevices", timeOutToken.Token);

                // An unauthorized response here only shows the alert; unlike the primary check, it
                // clears no stored data.
                if (deviceResult.Data == null)
                {
                    if (deviceResult.Code == Constants.Unauthorize)
                    {
                        PlatformService.DisplayAlertOnUI(TextProvider.GetValue("warning"), TextProvider.GetValue("device_not_recognize"));
                    }

                    // stop busy activity
                    PlatformService.BeginInvokeOnMainThread(() =>
                    {
                        IsBusy = false;
                    });
                    return;
                }

                // Writes the same RemoteCacheItem shape that LoadDataAsync deserializes, so the
                // next local load uses this result.
                await _localDatabaseService.AddKeyValuePair(DbConstants.RemoteDeviceListKey, JsonConvert.SerializeObject(new RemoteCacheItem<UserDevice>
                {
                    SyncedTime = DateTimeOffset.Now,
                    Data = deviceResult.Data
                }));

                LastSyncTime = StringHelper.GetFormattedSyncTime(DateTimeOffset.Now);
                _userDevices = deviceResult.Data.Select(i => new DeviceItemViewModel(i, SelectItem) { IsCurrentDevice = i.Id == userAccount.DeviceId })
                    .OrderByDescending(i => i.Device?.LastActiveTime).ToList();
            }

            PlatformService.BeginInvokeOnMainThread(() =>
            {
                IsBusy = false;
                OnPropertyChanged(nameof(LastSyncTime));
                OnPropertyChanged(nameof(UserDevices));
            });
        }

        /// <summary>
        /// Each DeviceItemViewModel receives this method as its callback. It selects the item
        /// first, because the actions it dispatches read _selectedDevice. "delete" and
        /// "make_primary" start those actions; any other string or a non-string param only selects.
        /// </summary>
        private void SelectItem(DeviceItemViewModel obj, object param)
        {
            SelectedDevice = obj;
            if (param is string p)
            {
                switch (p)
                {
                       case "delete":
                        DeleteItem();
                        break;
                    case "make_primary":
                        MakePrimaryDevice();
                        break;
                }
            }
        }

        /// <summary>
        /// Asks for confirmation, then deletes on the server. A missing body reports response.Code,
        /// a non-zero ErrorCode reports its mapped message, and an exception is logged and reported
        /// as "EXCEPTION". Every failure path resets IsBusy and returns before the local list
        /// changes.
        /// </summary>
        private void DeleteItem()
        {
            if (_selectedDevice == null)
                return;

            PlatformService.DisplayYesNo(TextProvider.GetValue("device_delete"),
                TextProvider.GetValue("device_delete_msg"),
                async (result) =>
                {
                    if (!result)
                        return;

                    IsBusy = true;
                    try
                    {
                        using (CancellationTokenSource timeOutToken = new CancellationTokenSource())
                        {
                            var response = await _restService
                                .Delete<Response<bool>>(SettingsProvider.SafeIdApi,
                                    $"UserDevices/{_selectedDevice.Id}",
                                    timeOutToken.Token)
                                .ConfigureAwait(true);

                            if (response.Data == null)
                            {
                                await PlatformService.DisplayAlert(
                                    TextProvider.GetValue("error"),
                                    string.Format(TextProvider.GetValue("device_delete_failed"), response.Code));
                                IsBusy = false;
                                return;
                            }

                            if (response.Data.ErrorCode != 0)
                            {
                                await PlatformService.DisplayAlert(
                                    TextProvider.GetValue("error"),
                                    string.Format(TextProvider.GetValue("device_delete_failed"), response.Data.ErrorCode.GetErrorMessage()));
                                IsBusy = false;
                                return;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggerService.Error("DeleteItem", ex);
                        await PlatformService.DisplayAlert(
                            TextProvider.GetValue("error"),
                            string.Format(TextProvider.GetValue("device_delete_failed"), "EXCEPTION"));
                        IsBusy = false;
                        return;
                    }

                    // The local list and cache change only after the server confirms the delete;
                    // the cache is rebuilt from the remaining items' Device objects.
                    _userDevices.Remove(_selectedDevice);

                    // update cache
                    await _localDatabaseService.AddKeyValuePair(DbConstants.RemoteDeviceListKey, JsonConvert.SerializeObject(new RemoteCacheItem<UserDevice>
                    {
                        SyncedTime = DateTimeOffset.Now,
                        Data = _userDevices.Select(i => i.Device).ToList()
                    }));

                    OnPropertyChanged(nameof(UserDevices));
                    DeviceManageVisible = false;
                    // Assigns the field rather than the property, so no SelectedDevice change
                    // notification is raised.
                    _selectedDevice = null;

                    IsBusy = false;
                }, "Yes", "No");
        }

        /// <summary>
        /// Declared async void, so the command and SelectItem start it without awaiting. Its
        /// failure handling mirrors DeleteItem, reporting result.Code, the mapped ErrorCode message
        /// or "EXCEPTION".
        /// </summary>
        private async void MakePrimaryDevice()
        {
            if (_selectedDevice == null)
                return;
            IsBusy = true;
            try
            {
                using (CancellationTokenSource timeOutToken = new CancellationTokenSource())
                {
                    // Sends no request body; the device id travels in the path.
                    var result = await _restService
                        .Put<Response<bool>>(SettingsProvider.SafeIdApi,
                            null,
                            $"UserDevices/PrimaryDevice/{_selectedDevice.Id}",
                            timeOutToken.Token)
                        .ConfigureAwait(true);

                    if (result.Data == null)
                    {
                        await PlatformService.DisplayAlert(
                            TextProvider.GetValue("error"),
                            string.Format(TextProvider.GetValue("failed_set_primary_device"), result.Code));
                        IsBusy = false;
                        return;
                    }

                    if (result.Data.ErrorCode != 0)
                    {
                        await PlatformService.DisplayAlert(
                            TextProvider.GetValue("error"),
                            string.Format(TextProvider.GetValue("failed_set_primary_device"), result.Data.ErrorCode.GetErrorMessage()));
                        IsBusy = false;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerService.Error("MakePrimaryDevice", ex);
                await PlatformService.DisplayAlert(
                    TextProvider.GetValue("error"),
                    string.Format(TextProvider.GetValue("failed_set_primary_device"), "EXCEPTION"));
                IsBusy = false;
                return;
            }

            // Clears every flag before setting the selected one, leaving exactly one device marked
            // primary locally.
            foreach (var device in _userDevices)
            {
                device.Device.IsPrimary = false;
            }

            _selectedDevice.Device.IsPrimary = true;

            // update cache
            await _localDatabaseService.AddKeyValuePair(DbConstants.RemoteDeviceListKey, JsonConvert.SerializeObject(new RemoteCacheItem<UserDevice>
            {
                SyncedTime = DateTimeOffset.Now,
                Data = _userDevices.Select(i => i.Device).ToList()
            }));
            // Updates the cached user as well, so the primary check in LoadFromRemote finds
            // nothing to save when the server agrees.
            var userAccount = await _cacheDataService.GetUser();
            userAccount.PrimaryDeviceId = _selectedDevice.Id;
            await _cacheDataService.SaveKeyValue(DbConstants.DnServerUserKey, JsonConvert.SerializeObject(userAccount), false, 0L).ConfigureAwait(true);

            OnPropertyChanged(nameof(UserDevices));
            DeviceManageVisible = false;
            _selectedDevice = null;

            // Runs only on success; each failure path above has already reset IsBusy and returned.
            IsBusy = false;

        }

        #endregion
    }
}
