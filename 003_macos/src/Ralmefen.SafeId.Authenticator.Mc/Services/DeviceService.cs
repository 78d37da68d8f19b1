/*
 * Answers device questions for the shared code on macOS: a fixed platform name, the per-user local
 * application data folder, the system pasteboard, OS and bundle versions, and the size of an image
 * read from raw bytes.
 */
using AppKit;
using CoreGraphics;
using Ralmefen.SafeId.Base.Interfaces;
using Foundation;
using System;
using System.IO;

namespace Ralmefen.SafeId.Authenticator.Mc.Services
{
    public class DeviceService : IDeviceService
    {

        private ILoggerService _loggerService;
        public DeviceService(ILoggerService loggerService)
        {
            _loggerService = loggerService;
        }

        public string BaseFilePath => "Content";


        public string DevicePlatfrom => "MacOS";

        /// <summary>
        /// The Create option makes the folder when it does not yet exist, so callers get a path
        /// they can write under.
        /// </summary>
        public String LocalDataPath => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);

        public void Back()
        {
            throw new NotImplementedException();
        }

        public void Close()
        {
        }

        public void CopyToClipboard(string text)
        {
            NSPasteboard pasteboard = NSPasteboard.GeneralPasteboard;
            // Clearing first gives this app ownership of the pasteboard and drops what was on it,
            // so afterwards it holds only the new string.
            pasteboard.ClearContents();
            pasteboard.WriteObjects(new NSString[] { new NSString(text) });
        }

        public string DeviceOsVersion()
        {
            return NSProcessInfo.ProcessInfo.OperatingSystemVersionString;
        }

        public String GetAppVersion()
        {
            // Reads CFBundleShortVersionString from the main bundle's Info.plist.
            return (NSString)NSBundle.MainBundle.InfoDictionary["CFBundleShortVersionString"];
        }

        public float GetDeviceDensity()
        {
            return 1.3f;
        }

        public string GetDeviceDescription()
        {
            // The format is platform, comma, host name, dash, OS version string, for example
            // MacOS,<host>-<version text>.
            return $"{DevicePlatfrom},{NSProcessInfo.ProcessInfo.HostName}-{DeviceOsVersion()}";

        }

        public int GetOSVersionCode()
        {
            // Major part only: an OS at 10.15.7 yields 10.
            return (Int32)NSProcessInfo.ProcessInfo.OperatingSystemVersion.Major;
        }

        public (int width, int height) GetWidthAndHeightFromImageSource(byte[] source)
        {
            NSImage image = new NSImage(NSData.FromStream(new MemoryStream(source)));
            // Sizes are in points as NSImage reports them, truncated toward zero, so 120.6 becomes
            // 120.
            return ((int)image.Size.Width, (int)image.Size.Height);
        }

        public void StartSmsListener(Action<string> smsReceivedCallback)
        {
            throw new NotImplementedException();
        }
    }
}
