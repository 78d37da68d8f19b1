using Ralmefen.SafeId.Base.Models;

namespace Ralmefen.SafeId.Base.Interfaces
{
    public interface IAnalyticsService
    {
        AnalyticsSettings GetAnalyticsSettings();

        void SetAnalyticsSettings(AnalyticsSettings settings);

        void LogEvent(string eventName, string value);
    }
}
