/*
 * Rounds image views into circles by giving their layer a corner radius of half the width and
 * clipping to it, optionally with a validated hex background colour.
 */
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using AppKit;

namespace Ralmefen.SafeId.Authenticator.Mc.Helpers
{
    public static class ImageViewExtension
    {
        public static void SetRoundCorners(this NSImageView image)
        {
            // Views without a backing layer are left unchanged. A 40-wide square view gets radius
            // 20 and becomes a circle.
            if (image != null && image.Layer != null)
            {
                var radius = image.Bounds.Width / 2;
                image.Layer.CornerRadius = radius;
                image.Layer.BackgroundColor = NSColor.Clear.CGColor;
                image.Layer.MasksToBounds = true;
            }
        }

        public static void SetRoundCorners(this NSImageView image, string backgroundColor)
        {
            if (image != null && image.Layer != null)
            {
                var radius = image.Bounds.Width / 2;
                image.Layer.CornerRadius = radius;
                if (IsValidColor(backgroundColor))
                {
                    image.Layer.BackgroundColor = NSColorHelper.FromHex(backgroundColor).CGColor;
                }
                image.Layer.MasksToBounds = true;
            }
        }

        public static bool IsValidColor(string color)
        {
            if (string.IsNullOrEmpty(color))
            {
                return false;
            }
            // Accepts # followed by exactly 3 or 6 hex digits, such as "#fff" or "#1a2b3c", the
            // two forms FromHex handles. "#ffff" fails.
            return Regex.IsMatch(color, @"^#(?:[0-9a-fA-F]{3}){1,2}$");
        }
    }
}
