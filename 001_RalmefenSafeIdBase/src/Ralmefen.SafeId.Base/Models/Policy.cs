/*
 * Holds PIN and app-lock rules, builds them from a token's policy fields and formats the lockout
 * time for display. GetPolicyFromTokenData decodes the six characters of PinSafe by position and
 * copies the numeric PIN and idle fields. On bad input it returns either null or an all-default
 * Policy, as nullOnError selects.
 */
using System;

namespace Ralmefen.SafeId.Base.Models
{
    public class Policy
    {
        public int MinNumberOfUppercaseCharacters { get; set; }
        public int MinNumberOfLowercaseCharacters { get; set; }
        public int MinNumberOfSpecialCharacters { get; set; }
        public int MinNumberOfNumbers { get; set; }
        public int MaxSequentialLength { get; set; }
        public int MaxSimilarPairs { get; set; }

        public int PinLength { get; set; }
        public int MaxPinRetries { get; set; }
        public int PinLockoutTimeSeconds { get; set; }
        public int PinLifetime { get; set; }

        public int AppIdleLockTimeSeconds { get; set; }
        public bool RequireBiometricUnlock { get; set; }

        public static Policy GetPolicyFromTokenData(TokenModel token, bool nullOnError=false)
        {
            if (token?.PinSafe == null || token.PinSafe.Length != 6)
            {
                return nullOnError ? null : new Policy();
            }

            try
            {
                // The PinSafe characters are read as digits in this order: numbers, lowercase,
                // uppercase, special, max sequential length, max similar pairs. So "210302" gives
                // 2, 1, 0, 3, 0, 2. A character that is not a digit gives -1 from
                // char.GetNumericValue rather than an exception.
                return new Policy
                {
                    MinNumberOfNumbers = (int)char.GetNumericValue(token.PinSafe[0]),
                    MinNumberOfLowercaseCharacters = (int)char.GetNumericValue(token.PinSafe[1]),
                    MinNumberOfUppercaseCharacters = (int)char.GetNumericValue(token.PinSafe[2]),
                    MinNumberOfSpecialCharacters = (int)char.GetNumericValue(token.PinSafe[3]),
                    MaxSequentialLength = (int)char.GetNumericValue(token.PinSafe[4]),
                    MaxSimilarPairs = (int)char.GetNumericValue(token.PinSafe[5]),
                    PinLength = token.PinLen,
                    PinLifetime = token.PinLife,
                    MaxPinRetries = token.PinReTryLimit,
                    PinLockoutTimeSeconds = token.PinLock,
                    RequireBiometricUnlock = token.IsBioAuthSupported,
                    AppIdleLockTimeSeconds = token.AppIdle
                };
            }
            catch (Exception)
            {
                return nullOnError ? null : new Policy();
            }
        }

        /// <summary>
        /// Values up to 60 are shown in seconds. Above 60 the value is shown in whole minutes by
        /// integer division, so 90 shows as "1" with minutesStr and 150 as "2".
        /// </summary>
        public string PinLockoutTimeDisplay(string secondsStr, string minutesStr)
        {
            if (PinLockoutTimeSeconds == 0)
                return("0 " + secondsStr);
            if (PinLockoutTimeSeconds <= 60)
                return($"{PinLockoutTimeSeconds} {secondsStr}");
            else
                return ($"{PinLockoutTimeSeconds/60} {minutesStr}");
        }
    }
}
