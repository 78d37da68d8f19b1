using AppKit;
using Ralmefen.SafeId.Base.Interfaces;
using SkiaSharp;
using System;
using System.Threading.Tasks;
using ZXing;
using ZXing.Common;

namespace Ralmefen.SafeId.Authenticator.Mc.Services
{
    public class CodeScanService : ICodeScanService
    {
        private const string Tag = "CodeScanService";
        private readonly ILoggerService _loggerService;

        public CodeScanService(ILoggerService loggerService)
        {
            _loggerService = loggerService;
        }

        /// <summary>
        /// The user picks an image that shows the QR code; returns the text of the code, or null when there is none.
        /// </summary>
        public Task<string> ScanQRCodeAsync()
        {
            var panel = NSOpenPanel.OpenPanel;
            panel.CanChooseFiles = true;
            panel.CanChooseDirectories = false;
            panel.AllowsMultipleSelection = false;
            panel.AllowedFileTypes = new[] { "png", "jpg", "jpeg", "gif", "bmp" };

            if (panel.RunModal() != 1 || panel.Url == null)
            {
                return Task.FromResult<string>(null);
            }

            var imagePath = panel.Url.Path;
            return Task.Run(() => ReadQRCode(imagePath));
        }

        private string ReadQRCode(string imagePath)
        {
            try
            {
                using (var decoded = SKBitmap.Decode(imagePath))
                {
                    if (decoded == null)
                    {
                        return null;
                    }

                    using (var bitmap = decoded.Copy(SKColorType.Bgra8888))
                    {
                        var source = new RGBLuminanceSource(bitmap.Bytes, bitmap.Width, bitmap.Height,
                            RGBLuminanceSource.BitmapFormat.BGRA32);
                        var reader = new BarcodeReaderGeneric
                        {
                            Options = new DecodingOptions
                            {
                                PossibleFormats = new[] { BarcodeFormat.QR_CODE },
                                TryHarder = true
                            }
                        };

                        return reader.Decode(source)?.Text;
                    }
                }
            }
            catch (Exception e)
            {
                _loggerService.Error(Tag, e);
                return null;
            }
        }
    }
}
