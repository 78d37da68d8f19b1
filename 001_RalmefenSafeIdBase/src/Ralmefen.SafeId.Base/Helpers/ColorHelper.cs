/*
 * Picks a background color from a fixed 64-entry palette and pairs it with a contrasting text
 * color. Both are returned as a (background, text) tuple.
 */
using System;
using System.Diagnostics.Tracing;

namespace Ralmefen.SafeId.Base.Helpers
{
    public class ColorHelper
    {
        public static readonly string[] ColorList = new string[]
        {
            "#e53935", "#d32f2f", "#c62828", "#b71c1c",
            "#D81B60", "#C2185B", "#AD1457", "#880E4F",
            "#8E24AA", "#7B1FA2", "#6A1B9A", "#4A148C",
            "#5E35B1", "#512DA8", "#4527A0", "#311B92",
            "#3949AB", "#303F9F", "#283593", "#1A237E",
            "#00897B", "#00796B", "#00695C", "#004D40",
            "#43A047", "#388E3C", "#2E7D32", "#1B5E20",
            "#1E88E5", "#1976D2", "#1565C0", "#0D47A1",
            "#039BE5", "#0288D1", "#0277BD", "#01579B",
            "#00ACC1", "#0097A7", "#00838F", "#006064",
            "#7CB342", "#689F38", "#558B2F", "#33691E",
            "#C0CA33", "#AFB42B", "#9E9D24", "#827717",
            "#FDD835", "#FBC02D", "#F9A825", "#F57F17",
            "#FFB300", "#FFA000", "#FF8F00", "#FF6F00",
            "#FB8C00", "#F57C00", "#EF6C00", "#E65100",
            "#F4511E", "#E64A19", "#D84315", "#BF360C",
        };

        public static (string, string) GetRandomColors()
        {
            Random rnd = new Random((int)(DateTime.Now.Ticks % 100000));
            // Next excludes its upper bound, so colorIndex spans 0–63 and covers the whole
            // palette.
            int colorIndex = rnd.Next(0, ColorList.Length);
            string colorValue = ColorList[colorIndex];
            
            //Form another conditional for text color
            string textColorValue = (colorIndex > 27) ? "#000000" : "#FFFFFF";

            return (colorValue, textColorValue);
        }
    }
}
