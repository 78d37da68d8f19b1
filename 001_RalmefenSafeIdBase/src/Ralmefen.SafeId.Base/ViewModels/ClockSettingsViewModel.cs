using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.Utils;
using System;
using System.Net.Http;
using System.Threading;
using System.Windows.Input;

namespace Ralmefen.SafeId.Base.ViewModels
{
    public class ClockSettingsViewModel : HomeNavBaseViewModel
    {
        private const string TimeFormat = "yyyy-MM-dd HH:mm:ss";
        private const int MaxTimeDifferenceSeconds = 30;
        private static readonly TimeSpan RefreshInterval = TimeSpan.FromSeconds(1);

        private Timer _timer;
        private string _currentLocalTime;
        private string _currentUTCTime;
        private string _timeZone;
        private string _offSet;
        private string _dayLightName;
        private string _daylightSaveSupport;

        public ClockSettingsViewModel(ILoggerService loggerService, IPlatformService platformService)
            : base(loggerService, platformService, "ClockSettingsVM")
        {
            VerifyTimeCommand = new ActionCommand(VerifyTime);
        }

        public string CurrentLocalTime
        {
            get
            {
                return _currentLocalTime;
            }
            private set
            {
                _currentLocalTime = value;
                OnPropertyChanged(nameof(CurrentLocalTime));
            }
        }

        public string CurrentUTCTime
        {
            get
            {
                return _currentUTCTime;
            }
            private set
            {
                _currentUTCTime = value;
                OnPropertyChanged(nameof(CurrentUTCTime));
            }
        }

        public string TimeZone
        {
            get
            {
                return _timeZone;
            }
            private set
            {
                _timeZone = value;
                OnPropertyChanged(nameof(TimeZone));
            }
        }

        public string OffSet
        {
            get
            {
                return _offSet;
            }
            private set
            {
                _offSet = value;
                OnPropertyChanged(nameof(OffSet));
            }
        }

        public string DayLightName
        {
            get
            {
                return _dayLightName;
            }
            private set
            {
                _dayLightName = value;
                OnPropertyChanged(nameof(DayLightName));
            }
        }

        public string DaylightSaveSupport
        {
            get
            {
                return _daylightSaveSupport;
            }
            private set
            {
                _daylightSaveSupport = value;
                OnPropertyChanged(nameof(DaylightSaveSupport));
            }
        }

        public ICommand VerifyTimeCommand { get; private set; }

        public void LoadTimeData()
        {
            StopTimer();
            UpdateTimeData();
            _timer = new Timer(state =>
            {
                PlatformService.BeginInvokeOnMainThread(UpdateTimeData);
            }, null, RefreshInterval, RefreshInterval);
        }

        public void StopTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }

        private void UpdateTimeData()
        {
            var timeZone = TimeZoneInfo.Local;
            var now = DateTime.Now;
            var offset = timeZone.GetUtcOffset(now);

            CurrentLocalTime = now.ToString(TimeFormat);
            CurrentUTCTime = now.ToUniversalTime().ToString(TimeFormat);
            TimeZone = timeZone.DisplayName;
            OffSet = (offset < TimeSpan.Zero ? "-" : "+") + offset.ToString(@"hh\:mm");
            DayLightName = timeZone.DaylightName;
            DaylightSaveSupport = timeZone.SupportsDaylightSavingTime ? TextProvider.GetValue("yes") : TextProvider.GetValue("no");
        }

        private async void VerifyTime()
        {
            try
            {
                using (var httpClient = new HttpClient())
                using (var response = await httpClient.GetAsync(SettingsProvider.SafeIdApi).ConfigureAwait(false))
                {
                    var serverTime = response.Headers.Date;
                    if (serverTime == null)
                    {
                        PlatformService.ShowInformationMessageOnUI(TextProvider.GetValue("action_failed"), TextProvider.GetValue("cannot_get_data_from_server"));
                        return;
                    }

                    var difference = (int)Math.Abs(Math.Round((DateTimeOffset.UtcNow - serverTime.Value).TotalSeconds));
                    var message = difference <= MaxTimeDifferenceSeconds
                        ? TextProvider.GetValue("time_in_sync")
                        : TextProvider.GetValue("time_out_of_sync");
                    PlatformService.ShowInformationMessageOnUI(TextProvider.GetValue("verify_time_remote"), string.Format(message, difference));
                }
            }
            catch (Exception e)
            {
                LoggerService.Error(Tag, e);
                PlatformService.ShowInformationMessageOnUI(TextProvider.GetValue("action_failed"), TextProvider.GetValue("cannot_get_data_from_server"));
            }
        }
    }
}
