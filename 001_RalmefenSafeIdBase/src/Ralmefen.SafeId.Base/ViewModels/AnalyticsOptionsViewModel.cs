/*
 * Edits the crash-reporting and analytics opt-ins. ReloadOptions copies the current settings from
 * the analytics service into two flags. The save command writes the flags as JSON through the
 * cache service, applies them to the analytics service and navigates back.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Ralmefen.SafeId.Base.Database;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Models;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.Utils;
using Newtonsoft.Json;

namespace Ralmefen.SafeId.Base.ViewModels
{
    public class AnalyticsOptionsViewModel : BaseViewModel
    {
        private readonly ICacheDataService _cacheDataService;
        private bool _crashEnabled;
        private bool _analyticsEnabled;
        private readonly IAnalyticsService _analyticsService;

        public AnalyticsOptionsViewModel(ILoggerService loggerService,
            IPlatformService platformService, 
            ICacheDataService cacheDataService, IAnalyticsService analyticsService) : 
            base(loggerService, platformService, "AnalyticsOptionsVM")
        {
            _cacheDataService = cacheDataService;
            _analyticsService = analyticsService;
            SaveAnalyticsCommand = new AsyncCommand(SaveAnalyticSettings);
        }

        public ICommand SaveAnalyticsCommand { get; set; }

        public bool CrashEnabled
        {
            get
            {
                return _crashEnabled;
            }
            set
            {
                if (value == _crashEnabled)
                {
                    return;
                }
                _crashEnabled = value;
            }
        }

        public bool AnalyticsEnabled
        {
            get
            {
                return _analyticsEnabled;
            }
            set
            {
                if (value == _analyticsEnabled)
                {
                    return;
                }
                _analyticsEnabled = value;
            }
        }

        /// <summary>
        /// When the service returns no settings, both flags keep their previous values.
        /// </summary>
        public void ReloadOptions()
        {
            var settings = _analyticsService.GetAnalyticsSettings();
            if (settings != null)
            {
                CrashEnabled = settings.CrashlyticsEnabled;
                AnalyticsEnabled = settings.AnalyticsEnabled;
            }
        }

        private async Task SaveAnalyticSettings()
        {
            // Built from the backing fields, so it records the values the view last set on the two
            // properties.
            var analyticsSettings = new AnalyticsSettings
            {
                AnalyticsEnabled = _analyticsEnabled,
                CrashlyticsEnabled = _crashEnabled
            };

            // Persisted first and applied second, so an exception from the save leaves the running
            // service unchanged and the page open.
            await _cacheDataService.SaveKeyValue(DbConstants.AnalyticsSettings, JsonConvert.SerializeObject(analyticsSettings))
                .ConfigureAwait(true);

            _analyticsService.SetAnalyticsSettings(analyticsSettings);

            await PlatformService.NavigateFromAsync();
        }
    }
}
