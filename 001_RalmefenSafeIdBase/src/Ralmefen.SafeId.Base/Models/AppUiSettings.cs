/*
 * Groups the user-interface preferences: dark mode and the token list style.
 */
namespace Ralmefen.SafeId.Base.Models
{
    public class AppUiSettings
    {
        public bool DarkModeEnabled { get; set; }
        public TokensUIMode TokenUIStyle { get; set; }
    }
}
