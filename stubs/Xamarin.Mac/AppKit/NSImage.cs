// A plain stand-in for Apple's API: AppKit's NSImage. An image made from data knows its size (SkiaSharp
// reads it from the encoded image); a named image or one made from a file name is only a name here.
using System.IO;
using CoreGraphics;
using Foundation;
using SkiaSharp;

namespace AppKit
{
    public class NSImage : NSObject
    {
        private NSImage()
        {
        }

        // Data that is no image gives an image of size zero.
        public NSImage(NSData data)
        {
            var info = SKBitmap.DecodeBounds(data.ToArray());
            Size = new CGSize(info.Width, info.Height);
        }

        public NSImage(string fileName)
        {
        }

        // Null when the stream holds no image.
        public static NSImage FromStream(Stream stream)
        {
            var image = new NSImage(NSData.FromStream(stream));
            return image.Size.Width > 0 ? image : null;
        }

        public static NSImage ImageNamed(NSImageName name)
        {
            return new NSImage();
        }

        public CGSize Size { get; }
    }
}
