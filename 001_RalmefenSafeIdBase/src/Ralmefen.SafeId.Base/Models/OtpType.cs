/*
 * Lists two one-time password kinds, with Hotp as the default value 0.
 */
namespace Ralmefen.SafeId.Base.Models
{
    public enum OtpType
    {
        Hotp,
        Totp,
    }
}
