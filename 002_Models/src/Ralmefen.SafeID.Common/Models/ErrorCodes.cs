/*
 * Integer error codes grouped by range: 300xx for bad requests, 40001 for not found, 401xx for
 * forbidden and 500xx for internal server errors. Being int they fit the ErrorCode on Response, so
 * callers compare against these names instead of literal numbers. As const fields their values are
 * compiled into each caller, so renumbering one needs dependent code rebuilt.
 */
namespace Ralmefen.SafeID.Common.Models
{
    public static class ErrorCodes
    {
        // bad request errors
        public const int NameRequired = 30001;

        public const int EmailRequired = 30002;

        public const int PasswordRequired = 30003;

        public const int IdConflicts = 30004;

        public const int EmailInvalid = 30005;

        public const int NotValidated = 30006;

        public const int RequiredDataMissing = 30007;

        public const int InvalidData = 30008;

        public const int LinkExpired = 30009;

        public const int AlreadyValidated = 30010;

        public const int DeviceIdRequired = 30011;

        public const int DeviceNameRequired = 30012;

        public const int IdentityRequired = 30013;

        public const int PhoneInvalid = 30014;

        public const int MultipleUsersForGivenIds = 30015;

        public const int CodeExpired = 30016;

        public const int CannotDeleteLastIdentity = 30017;

        public const int InvalidCode = 30018;

        public const int AlreadyAdded = 30019;

        public const int DownloadNotAllowedForThisDevice = 30020;

        public const int InvalidDevice = 30021;

        public const int DeviceLoginCodeRequired = 30022;

        public const int CannotDeletePrimaryIdentity = 30023;

        public const int CannotDeletePrimaryDevice = 30024;

        /// <summary>
        /// Bad-request codes run without gaps from 30001 to 30025, so the next free one is 30026.
        /// </summary>
        public const int PrimaryEmailNotSet = 30025;

        // not found
        public const int NotFound = 40001;

        // forbidden
        public const int InvalidCredentials = 40101;

        /// <summary>
        /// Forbidden codes start at 40101, a range apart from the 40001 not-found code.
        /// </summary>
        public const int InvalidUser = 40102;

        // internal server error
        public const int HashFailed = 50001;

        public const int SaveUserFailed = 50002;

        public const int SaveDataFailed = 50003;

        /// <summary>
        /// Internal-error codes run from 50001 to 50004.
        /// </summary>
        public const int VerificationSendFailed = 50004;
    }
}
