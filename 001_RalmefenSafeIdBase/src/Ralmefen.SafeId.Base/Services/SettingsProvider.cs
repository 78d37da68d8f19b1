using System.Threading.Tasks;
using Newtonsoft.Json;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Models;

namespace Ralmefen.SafeId.Base.Services
{
    public static class SettingsProvider
    {
        private const string SettingsFileName = "appsettings.json";

        private static AppSettingsModel _appSettings = new AppSettingsModel();

        public static string SafeIdApi => _appSettings.SafeIdApi;

        public static async Task Setup(IFileReaderService fileReaderService)
        {
            var jsonText = await fileReaderService.GetTextFromFile(SettingsFileName).ConfigureAwait(false);
            if (string.IsNullOrEmpty(jsonText))
            {
                return;
            }

            _appSettings = JsonConvert.DeserializeObject<AppSettingsModel>(jsonText) ?? new AppSettingsModel();
        }
    }
}
