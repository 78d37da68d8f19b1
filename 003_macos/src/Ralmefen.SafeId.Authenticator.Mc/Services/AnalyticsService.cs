using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Models;
using System;
using System.Threading.Tasks;

namespace Ralmefen.SafeId.Authenticator.Mc.Services
{
    public class AnalyticsService : IAnalyticsService
    {
        private const string Tag = "Analytics";
        private readonly ILoggerService _loggerService;
        private readonly ICacheDataService _cacheDataService;
        private AnalyticsSettings _analyticsSettings;
        private bool _analyticsSettingsChecked;

        public AnalyticsService(ILoggerService loggerService, ICacheDataService cacheDataService)
        {
            _loggerService = loggerService;
            _cacheDataService = cacheDataService;
        }

        public AnalyticsSettings GetAnalyticsSettings()
        {
            if (!_analyticsSettingsChecked)
            {
                try
                {
                    // the options the user saved in an earlier run
                    _analyticsSettings = Task.Run(() => _cacheDataService.GetAnalyticsSettings()).Result;
                    _analyticsSettingsChecked = true;
                }
                catch (Exception e)
                {
                    _loggerService.Error(Tag, e);
                }
            }

            return _analyticsSettings;
        }

        public void SetAnalyticsSettings(AnalyticsSettings settings)
        {
            _analyticsSettings = settings;
            _analyticsSettingsChecked = true;
        }

        public void LogEvent(string eventName, string value)
        {
            var settings = GetAnalyticsSettings();
            if (settings != null && !settings.AnalyticsEnabled)
            {
                return;
            }

            _loggerService.Info(0, Tag, $"{eventName}: {value}");
        }
    }
}
