/*
 * Declares the device-level operations that the shared code calls into: device and OS description,
 * screen density, app version, file paths, clipboard copy, SMS listening through a callback, and
 * reading an image's width and height from raw bytes.
 */
namespace Ralmefen.SafeId.Base.Interfaces
{
    public interface IDeviceService
    {
        string GetDeviceDescription();
        void Close();
        void Back();
        float GetDeviceDensity();
        string GetAppVersion();
        string DeviceOsVersion();

        string LocalDataPath { get; }
        string BaseFilePath { get; }
        string DevicePlatfrom { get; }
        int GetOSVersionCode();
        void CopyToClipboard(string text);
        void StartSmsListener(System.Action<string> smsReceivedCallback);
        (int width, int height) GetWidthAndHeightFromImageSource(byte[] source);
    }
}
