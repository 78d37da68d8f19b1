/*
 * Turns a bare image name into the path each UI platform loads it from, testing the platform flags
 * in order. Mobile targets and unrecognised platforms use the name unchanged. Desktop targets add
 * a folder prefix and ".png". On macOS, "white" or "black" in the name is swapped to suit the
 * theme.
 */
using Ralmefen.SafeId.Base.Interfaces;
using System;

namespace Ralmefen.SafeId.Base.Helpers
{
    public static class BaseImageHelper
    {
        public static string GetPlatformImage(IPlatformService platformService, string fileName)
        {
            if (platformService.IsAndroid() || platformService.IsIOS())
            {
                return fileName;
            }
            else if (platformService.IsMac())
            {
                // Theme 0 picks the black variant and any other theme the white one, so
                // "logo_white" becomes "logo_black.png".
                if (platformService.Theme == 0)
                {
                    fileName = fileName.Replace("white", "black");
                    return fileName + ".png";
                }
                else
                {
                    fileName = fileName.Replace("black", "white");
                    return fileName + ".png";
                }
            }
            else if (platformService.IsWPF())
            {
                return "Stuffs/" + fileName + ".png";
            }
            else if (platformService.IsUWP())
            {
                return "Assets\\" + fileName + ".png";
            }
            else if (platformService.IsGTK())
            {
                return "Resources/" + fileName + ".png";
            }

            return fileName;
        }
    }
}
