// A plain stand-in for SkiaSharp.Views.Mac (SkiaSharp's views for AppKit): SKCanvasView and its event
// arguments, and NSColor to SKColor. When the view is asked to display, it paints for real: OnPaintSurface
// is given a SkiaSharp raster surface of the view's frame size (nothing is painted while that size is empty),
// and then the surface is let go, as nothing shows it on screen.
using System;
using AppKit;
using CoreGraphics;
using SkiaSharp;

namespace SkiaSharp.Views.Mac
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }

    public class SKPaintGLSurfaceEventArgs : EventArgs
    {
    }

    public class SKCanvasView : NSView
    {
        public SKCanvasView()
        {
        }

        public override void SetNeedsDisplayInRect(CGRect invalidRect)
        {
            var info = new SKImageInfo((int)Frame.Width, (int)Frame.Height);
            if (info.Width <= 0 || info.Height <= 0)
            {
                return;
            }
            using (var surface = SKSurface.Create(info))
            {
                OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
                surface.Flush();
            }
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
        }
    }

    public static class MacExtensions
    {
        public static SKColor ToSKColor(this NSColor color)
        {
            return new SKColor((byte)(color.RedComponent * 255), (byte)(color.GreenComponent * 255),
                (byte)(color.BlueComponent * 255), (byte)(color.AlphaComponent * 255));
        }
    }
}
