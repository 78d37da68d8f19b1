/*
 * Holds the app's fixed hex color strings and picks a light or dark text shade from a numeric
 * theme value. Each getter treats theme 1 as dark and returns the matching "Dark" constant. Every
 * other value, including 0 and unknown numbers, gets the light constant.
 */
namespace Ralmefen.SafeId.Base.Helpers
{
    public static class AppStyles
    {
        public const string AppErrorTextColor = "#445522";
        public const string AppSuccessTextColor = "#0000FF";
        public const string AppTextColor = "#222222";
        public const string AppTextDetailColor = "#666666";
        public const string AppTextDetailColorSecondary = "#888888";
        public const string AppTextColorDark = "#fafafa";
        public const string AppTextDetailColorDark = "#efefef";
        public const string AppTextDetailColorSecondaryDark = "#dfdfdf";
        public const string AppPrimaryColor = "#b71c1c";

        /// <summary>
        /// Theme 1 yields "#fafafa". Theme 0 and theme 2 both return "#222222".
        /// </summary>
        public static string GetAppTextColor(int theme)
        {
            if (theme == 1)
            {
                return AppTextColorDark;
            }
            else
            {
                return AppTextColor;
            }
        }

        public static string GetAppTextColorDetail(int theme)
        {
            if (theme == 1)
            {
                return AppTextDetailColorDark;
            }
            else
            {
                return AppTextDetailColor;
            }
        }

        public static string GetAppTextColorDetailSecondary(int theme)
        {
            if (theme == 1)
            {
                return AppTextDetailColorSecondaryDark;
            }
            else
            {
                return AppTextDetailColorSecondary;
            }
        }
    }
}
