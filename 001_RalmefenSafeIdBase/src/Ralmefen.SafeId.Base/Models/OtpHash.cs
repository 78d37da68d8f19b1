/*
 * Lists three hash choices, with Sha1 as the default value 0.
 */
namespace Ralmefen.SafeId.Base.Models
{
    public enum OtpHash
    {
        Sha1,
        Sha256,
        Sha512
    }
}
