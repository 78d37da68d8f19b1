/*
 * Carries one configuration value, the SafeIdApi string, for the application.
 */
namespace Ralmefen.SafeId.Base.Models
{
    public class AppSettingsModel
    {
        public string SafeIdApi { get; set; }
    }
}
