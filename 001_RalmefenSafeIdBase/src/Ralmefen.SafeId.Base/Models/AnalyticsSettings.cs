/*
 * Holds two on/off switches, one for analytics and one for crash reporting.
 */
namespace Ralmefen.SafeId.Base.Models
{
    public class AnalyticsSettings
    {
        public bool AnalyticsEnabled { get; set; }
        public bool CrashlyticsEnabled { get; set; }
    }
}
