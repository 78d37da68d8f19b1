namespace Ralmefen.SafeId.Authenticator.Mc.Helpers
{
    public static class PlatformCommonHelpers
    {
        public const int MaxAccountNameLength = 30;

        /// <summary>
        /// The account name as a short label: without the "Issuer:" prefix of an otpauth label, trimmed and shortened.
        /// </summary>
        public static string GetCleanAccountName(string accountName)
        {
            if (string.IsNullOrEmpty(accountName))
            {
                return accountName;
            }

            var name = accountName;
            var separatorIndex = name.IndexOf(':');
            if (separatorIndex >= 0 && separatorIndex < name.Length - 1)
            {
                name = name.Substring(separatorIndex + 1);
            }

            name = name.Trim();
            if (name.Length > MaxAccountNameLength)
            {
                name = name.Substring(0, MaxAccountNameLength - 3) + "...";
            }

            return name;
        }
    }
}
