/*
 * An access and refresh token pair, the same two strings Account holds.
 */
namespace Ralmefen.SafeID.Common.Models
{
    public class SecurityTokensResult
    {
        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }
    }
}
