/*
 * Shared numeric result codes: zero for success, the HTTP-style values 401 and 408, and two
 * app-specific errors.
 */
namespace Ralmefen.SafeId.Base.Helpers
{
    public class Constants
    {
        public const int SuccessCode = 0;
        public const int UnknownError = 50001;
        public const int Timeout = 408;
        public const int Unauthorize = 401;
        public const int DeserializeError = 50005;
    }
}
