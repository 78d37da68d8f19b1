/*
 * An extension method on int that maps seven known error codes to localized text, looking each one
 * up by key through TextProvider.
 */
using Ralmefen.SafeId.Base.Services;

namespace Ralmefen.SafeId.Base.Helpers
{
    public static class ErrorCodeHelper
    {
        public static string GetErrorMessage(this int code)
        {
            switch (code)
            {
                case 30016:
                    return TextProvider.GetValue("CodeExpired");
                case 40101:
                    return TextProvider.GetValue("InvalidCredentials");
                case 30004:
                    return TextProvider.GetValue("IdConflicts");
                case 30010:
                    return TextProvider.GetValue("AlreadyValidated");
                case 30017:
                    return TextProvider.GetValue("CannotDeleteLastIdentity");
                case 30008:
                    return TextProvider.GetValue("InvalidData");
                case 30018:
                    return TextProvider.GetValue("InvalidCode");
                // Any unmapped code, including 0, comes back as its decimal string, so 40400 gives
                // "40400".
                default:
                    return code.ToString();
            }
        }
    }
}
