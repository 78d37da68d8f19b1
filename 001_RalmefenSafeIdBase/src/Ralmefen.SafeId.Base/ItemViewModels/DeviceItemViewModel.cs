/*
 * Wraps one UserDevice as a row in a device list, with read-only views of its fields, display text
 * and a select command. The constructor builds the last-active label once, so a later change to
 * the device's time does not show. The caller sets IsCurrentDevice after construction, and
 * DeviceMessage and IsDeletable read it again on each get.
 */
using System;
using System.Windows.Input;
using Ralmefen.SafeId.Base.Helpers;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.Utils;
using Ralmefen.SafeId.Base.ViewModels;
using Ralmefen.SafeID.Common.Models;

namespace Ralmefen.SafeId.Base.ItemViewModels
{
    public class DeviceItemViewModel : SimpleBaseViewModel
    {
        private UserDevice _device;
        private Action<DeviceItemViewModel, object> _selectItemCallBack;

        public int Id { get { return _device.Id; } }
        public string DeviceName { get { return _device.DeviceName; } }
        public bool IsNotPrimary { get { return !_device.IsPrimary; } }
        public UserDevice Device { get { return _device; } }
        public string LastActiveTime { get; set; }

        public string DeviceMessage
        {
            get
            {
                if (IsCurrentDevice)
                    return TextProvider.GetValue("current_device");
                return LastActiveTime;
            }
        }

        public bool IsCurrentDevice { get; set; }
        public bool IsDeletable { get { return !IsCurrentDevice && IsNotPrimary; } }
        public ICommand SelectItemCommand { get; set; }

        public DeviceItemViewModel(UserDevice device, Action<DeviceItemViewModel, object> selectItemCallback)
        {
            _device = device;
            // A time that is not later than 100 years before now, such as DateTimeOffset.MinValue
            // from an unset field, shows as "-". Any other time is converted from UTC to local
            // time before it is formatted.
            LastActiveTime = TextProvider.GetValue("last_active_time") + ": " +
                             ((device.LastActiveTime > DateTimeOffset.UtcNow.AddYears(-100))
                                 ? StringHelper.GetFormattedTime(device.LastActiveTime.ToLocalTime())
                                 : "-");
            _selectItemCallBack = selectItemCallback;

            SelectItemCommand = new ActionParamCommand(param => { _selectItemCallBack.Invoke(this, param); });
        }
    }
}
