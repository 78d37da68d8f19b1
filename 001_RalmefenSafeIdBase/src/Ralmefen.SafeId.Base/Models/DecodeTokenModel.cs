/*
 * Pairs a decoded token with an error message and a decrypt-required flag.
 */
namespace Ralmefen.SafeId.Base.Models
{
    public class DecodeTokenModel
    {
        public TokenModel Token { get; set; }
        public string ErrorMessage { get; set; }
        public bool DecryptRequired { get; set; }
    }
}
