/*
 * Turns #-prefixed hex strings into NSColor, and picks fixed card greys by theme: dark greys for
 * ThemeId 1 and light greys otherwise.
 */
using AppKit;
using System.Globalization;

namespace Ralmefen.SafeId.Authenticator.Mc.Helpers
{
    public static class NSColorHelper
    {
        public static NSColor FromHex(string hexValue)
        {
            // The first character is dropped unchecked, and a 3-digit value doubles each digit. So
            // "#f80" becomes "ff8800", which is parsed as 0xFF8800 and split into red 255, green
            // 136 and blue 0.
            var hex = hexValue.Substring(1);
            if (hex.Length == 3)
            {
                hex = string.Concat(hex[0], hex[0], hex[1], hex[1], hex[2], hex[2]);
            }
            var colorInt = int.Parse(hex, NumberStyles.HexNumber);
            return NSColor.FromRgb((colorInt >> 16) & 0xFF, (colorInt >> 8) & 0xFF, (colorInt >> 0) & 0xFF);
        }

        public static NSColor GetCardBackColor()
        {
            if (AppDelegate.ThemeId == 1)
            {
                return NSColor.FromRgb(44, 44, 44);
            }
            return NSColor.FromRgb(229, 229, 229);
        }

        public static NSColor GetSecondCardBackColor()
        {
            if (AppDelegate.ThemeId == 1)
            {
                return NSColor.FromRgb(66, 66, 66);
            }
            return NSColor.FromRgb(200, 200, 200);
        }

        /// <summary>
        /// Returns the opposite theme's grey: the dark card colour in light themes and the light
        /// one for ThemeId 1.
        /// </summary>
        public static NSColor GetCardBackColorInverse()
        {
            if (AppDelegate.ThemeId == 1)
            {
                return NSColor.FromRgb(229, 229, 229);
            }
            return NSColor.FromRgb(44, 44, 44);
        }
    }
}
