using Ralmefen.SafeId.Base.Interfaces;
using Foundation;
using System.IO;
using System.Threading.Tasks;

namespace Ralmefen.SafeId.Authenticator.Mc.Services
{
    public class FileReaderService : IFileReaderService
    {
        private readonly IDeviceService _deviceService;

        public FileReaderService(IDeviceService deviceService)
        {
            _deviceService = deviceService;
        }

        public string GetBaseFilePath()
        {
            return Path.Combine(NSBundle.MainBundle.ResourcePath, _deviceService.BaseFilePath);
        }

        public async Task<string> GetTextFromFile(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            var filePath = Path.Combine(GetBaseFilePath(), path);
            if (!File.Exists(filePath))
            {
                return null;
            }

            return await File.ReadAllTextAsync(filePath).ConfigureAwait(false);
        }
    }
}
