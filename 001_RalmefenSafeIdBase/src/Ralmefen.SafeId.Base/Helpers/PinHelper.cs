using System;
using System.Collections.Generic;
using Ralmefen.SafeId.Base.Models;

namespace Ralmefen.SafeId.Base.Helpers
{
    public static class PinHelper
    {
        public static (bool updateRequired, bool bioUpdateRequired, Policy mergedPolicy, bool policyChanged) DnIsPolicyUpdateRequired(Policy activePolicy, TokenModel token)
        {
            var tokenPolicy = Policy.GetPolicyFromTokenData(token);
            var mergedPolicy = MergePolicy(activePolicy, tokenPolicy);

            // the PIN has to be changed when the merged PIN rules are stricter than those the current PIN was made under
            var updateRequired = mergedPolicy.PinLength > activePolicy.PinLength ||
                                 mergedPolicy.MinNumberOfNumbers > activePolicy.MinNumberOfNumbers ||
                                 mergedPolicy.MinNumberOfLowercaseCharacters > activePolicy.MinNumberOfLowercaseCharacters ||
                                 mergedPolicy.MinNumberOfUppercaseCharacters > activePolicy.MinNumberOfUppercaseCharacters ||
                                 mergedPolicy.MinNumberOfSpecialCharacters > activePolicy.MinNumberOfSpecialCharacters ||
                                 mergedPolicy.MaxSequentialLength != activePolicy.MaxSequentialLength ||
                                 mergedPolicy.MaxSimilarPairs != activePolicy.MaxSimilarPairs;

            var bioUpdateRequired = tokenPolicy.RequireBiometricUnlock;

            var policyChanged = updateRequired ||
                                mergedPolicy.MaxPinRetries != activePolicy.MaxPinRetries ||
                                mergedPolicy.PinLockoutTimeSeconds != activePolicy.PinLockoutTimeSeconds ||
                                mergedPolicy.PinLifetime != activePolicy.PinLifetime ||
                                mergedPolicy.AppIdleLockTimeSeconds != activePolicy.AppIdleLockTimeSeconds ||
                                mergedPolicy.RequireBiometricUnlock != activePolicy.RequireBiometricUnlock;

            return (updateRequired, bioUpdateRequired, mergedPolicy, policyChanged);
        }

        public static Policy DnGetMergePolicy(List<TokenModel> tokens)
        {
            var mergedPolicy = new Policy();

            foreach (var token in tokens)
            {
                mergedPolicy = MergePolicy(mergedPolicy, Policy.GetPolicyFromTokenData(token));
            }

            return mergedPolicy;
        }

        // Field by field the stricter of the two; 0 means "no limit" for the maximums.
        private static Policy MergePolicy(Policy first, Policy second)
        {
            return new Policy
            {
                MinNumberOfUppercaseCharacters = Math.Max(first.MinNumberOfUppercaseCharacters, second.MinNumberOfUppercaseCharacters),
                MinNumberOfLowercaseCharacters = Math.Max(first.MinNumberOfLowercaseCharacters, second.MinNumberOfLowercaseCharacters),
                MinNumberOfSpecialCharacters = Math.Max(first.MinNumberOfSpecialCharacters, second.MinNumberOfSpecialCharacters),
                MinNumberOfNumbers = Math.Max(first.MinNumberOfNumbers, second.MinNumberOfNumbers),
                MaxSequentialLength = MinNonZero(first.MaxSequentialLength, second.MaxSequentialLength),
                MaxSimilarPairs = MinNonZero(first.MaxSimilarPairs, second.MaxSimilarPairs),
                PinLength = Math.Max(first.PinLength, second.PinLength),
                MaxPinRetries = MinNonZero(first.MaxPinRetries, second.MaxPinRetries),
                PinLockoutTimeSeconds = Math.Max(first.PinLockoutTimeSeconds, second.PinLockoutTimeSeconds),
                PinLifetime = MinNonZero(first.PinLifetime, second.PinLifetime),
                AppIdleLockTimeSeconds = MinNonZero(first.AppIdleLockTimeSeconds, second.AppIdleLockTimeSeconds),
                RequireBiometricUnlock = first.RequireBiometricUnlock || second.RequireBiometricUnlock
            };
        }

        private static int MinNonZero(int first, int second)
        {
            if (first == 0)
            {
                return second;
            }

            if (second == 0)
            {
                return first;
            }

            return Math.Min(first, second);
        }
    }
}
