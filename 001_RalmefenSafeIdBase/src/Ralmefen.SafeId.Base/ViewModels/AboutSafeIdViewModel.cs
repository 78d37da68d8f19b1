/*
 * Shows the about screen. The constructor reads the app version from the device service and builds
 * two commands that open fixed pages in the browser. LoadDataAsync reads an about text file for
 * the current language and publishes it to the view.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Utils;

namespace Ralmefen.SafeId.Base.ViewModels
{
    public class AboutSafeIdViewModel : HomeNavBaseViewModel
    {
        private readonly IFileReaderService _fileReaderService;

        public AboutSafeIdViewModel(
            ILoggerService loggerService,
            IPlatformService platformService,
            IFileReaderService fileReaderService, IDeviceService deviceService) : 
            base(loggerService, platformService, "AboutSafeIdVM")
        {
            _fileReaderService = fileReaderService;
            // Starts empty, so bindings show nothing until LoadDataAsync replaces it.
            AboutText = "";
            AppVersionString = deviceService.GetAppVersion();
            OpenLincesePageCommand = new ActionCommand(async () =>{
                await PlatformService.OpenInBrowser("https://matrix.vendor.example:8448/_matrix/media/v1/download/matrix.vendor.example/aJPdeTqdAIoQRlgEPmLctxOn");
            });
            OpenRalmefenWebCommand = new ActionCommand(async () =>
            {
                await PlatformService.OpenInBrowser("http://www.vendor.example");
            });
        }

        public string AboutText { get; set; }
        public string AppVersionString { get; set; }

        public ICommand OpenLincesePageCommand { get; private set; }
        public ICommand OpenRalmefenWebCommand { get; private set; }
       

        protected override async Task<bool> LoadDataAsync(bool force = false)
        {
            // The file name carries the current language, so a language code "de" reads
            // "about_safeid.de.txt". ConfigureAwait(false) lets the continuation run off the UI
            // thread, which is why the assignment below is sent back to the main thread.
            var aboutText = await _fileReaderService
                .GetTextFromFile("about_safeid." + PlatformService.CurrentLanguage + ".txt")
                .ConfigureAwait(false);

            PlatformService.BeginInvokeOnMainThread(() =>
            {
                AboutText = aboutText;
                OnPropertyChanged(nameof(AboutText));
            });
            return true;
        }
    }
}
