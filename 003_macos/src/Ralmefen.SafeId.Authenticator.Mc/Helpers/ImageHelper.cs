/*
 * Loads NSImages from base64 text, from theme-named bundle files, or from web addresses cached on
 * disk under the app-data Images folder. For a web address, the getters return a cached file at
 * once if one exists. Otherwise they return a system placeholder and start SaveImage, which
 * downloads the file to the cache and later hands the loaded image to the caller's callback. Names
 * that are not web addresses load as bundle images with a .png suffix.
 */
using AppKit;
using System;
using Ralmefen.SafeId.Base.Interfaces;
using IO = System.IO;
using System.Net;

namespace Ralmefen.SafeId.Authenticator.Mc.Helpers
{
    public static class ImageHelper
    {
        public static NSImage GetFromStream(string base64Data)
        {
            // Convert.FromBase64String throws FormatException on text that is not valid base64,
            // and nothing here catches it.
            var imgBytes = Convert.FromBase64String(base64Data);
            IO.Stream stream = new IO.MemoryStream(imgBytes);
            var image = NSImage.FromStream(stream);
            return image;
        }

        public static NSImage GetThemeImage(string imagename)
        {
            // AppleInterfaceStyle holds "Dark" in dark mode. Any other value, including none,
            // picks the black variant, so "copy" becomes "copy_black.png".
            var result = Foundation.NSUserDefaults.StandardUserDefaults.StringForKey("AppleInterfaceStyle");
            if (result == "Dark")
            {
                return new NSImage(imagename + "_white.png");
            }
            return new NSImage(imagename + "_black.png");
        }

        public static NSImage GetImageForName(string name, string itemKey, Action<NSImage> downloadCompletedCallback, ILoggerService loggerService = null)
        {
            if (name == null)
            {
                return null;
            }
            // Any name containing http, which also covers https, is treated as a URL, and itemKey
            // names the cache file.
            if (name.Contains("http"))
            {
                var imagePath = IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "Images", itemKey);
                if (IO.File.Exists(imagePath))
                {
                    try
                    {
                        using (var fileData = IO.File.OpenRead(imagePath))
                        {
                            // An empty cache file is deleted and control falls through to a fresh
                            // download. A read error is logged and also falls through.
                            if (fileData != null && fileData.Length > 0)
                            {
                                var image = NSImage.FromStream(fileData);
                                fileData.Close();
                                return image;
                            }
                            else
                            {
                                fileData.Close();
                                IO.File.Delete(imagePath);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (loggerService != null)
                            loggerService.Error("ImageFailed", ex);
                    }

                }
                // SaveImage is async void and not awaited, so the placeholder returns at once and
                // the callback fires later only if the download succeeds.
                var noImg = NSImage.ImageNamed(NSImageName.Multiple);
                SaveImage(downloadCompleted: downloadCompletedCallback, url: name, path: imagePath, loggerService: loggerService);
                return noImg;
            }

            try
            {
                // A name that already contains .png is used as is; otherwise the suffix is added,
                // so "github" loads "github.png".
                return new NSImage(name.Contains(".png") ? name : name + ".png");
            }
            catch (Exception ex)
            {
                if (loggerService != null)
                    loggerService.Error("ImageFailed-main", ex);
                return null;
            }
        }

        /// <summary>
        /// Works like GetImageForName, but for local names it first swaps white and black in the
        /// name to match AppDelegate.ThemeId.
        /// </summary>
        public static NSImage GetPlatformImageForName(string name, string itemKey, Action<NSImage> downloadCompletedCallback, ILoggerService loggerService = null)
        {
            if (name == null)
            {
                return null;
            }
            if (name.Contains("http"))
            {
                var imagePath = IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "Images", itemKey);
                if (IO.File.Exists(imagePath))
                {
                    try
                    {
                        using (var fileData = IO.File.OpenRead(imagePath))
                        {
                            if (fileData != null && fileData.Length > 0)
                            {
                                var image = NSImage.FromStream(fileData);
                                fileData.Close();
                                return image;
                            }
                            else
                            {
                                fileData.Close();
                                IO.File.Delete(imagePath);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (loggerService != null)
                            loggerService.Error("ImageFailed", ex);
                    }

                }
                NSImage noImg = NSImage.ImageNamed(NSImageName.Multiple);
                SaveImage(downloadCompleted: downloadCompletedCallback, url: name, path: imagePath, loggerService: loggerService);
                return noImg;
            }

            try
            {
                // ThemeId 0 swaps every "white" in the name for "black", and other themes do the
                // reverse. For example, "logo_white" under theme 0 loads "logo_black.png".
                if (AppDelegate.ThemeId == 0)
                {
                    name = name.Replace("white", "black");
                }
                else
                {
                    name = name.Replace("black", "white");
                }
                return new NSImage(name.Contains(".png") ? name : name + ".png");
            }
            catch (Exception ex)
            {
                if (loggerService != null)
                    loggerService.Error("ImageFailed-main", ex);
                return null;
            }
        }

        public static async void SaveImage(Action<NSImage> downloadCompleted, string url, string path, ILoggerService loggerService = null)
        {
            try
            {
                using (var client = new WebClient())
                {
                    // The Images folder is created first so the download has a directory to write
                    // into.
                    if (!IO.Directory.Exists(IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "Images")))
                    {
                        IO.Directory.CreateDirectory(IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "Images"));
                    }
                    await client.DownloadFileTaskAsync(new Uri(url), path);
                    NSImage image;
                    // The image is read back from the saved file, so the callback gets the same
                    // data that later calls find in the cache.
                    using (var fileData = IO.File.OpenRead(path))
                    {
                        image = NSImage.FromStream(fileData);
                    }
                    downloadCompleted(image);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a malformed URL, a network error or an unreadable file,
                // is only logged, and the callback is not called.
                loggerService?.Error("ImageFailed-download", ex);
            }
        }
    }
}
