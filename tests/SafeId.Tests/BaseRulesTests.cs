using System.Collections.Generic;
using Ralmefen.SafeId.Base.Helpers;
using Ralmefen.SafeId.Base.Models;
using Ralmefen.SafeId.Base.Util;
using Xunit;

namespace SafeId.Tests
{
    public class StringCipherTests
    {
        [Fact]
        public void EncryptThenDecryptGivesTheTextBackAndAWrongKeyGivesNothing()
        {
            var cipher = StringCipher.Encrypt("SAFEIDCLIENT", "main-key", 256, 16);

            Assert.NotEqual("SAFEIDCLIENT", cipher);
            Assert.Equal("SAFEIDCLIENT", StringCipher.Decrypt(cipher, "main-key", 256, 16));
            Assert.True(string.IsNullOrEmpty(StringCipher.Decrypt(cipher, "other-key", 256, 16)));
            Assert.True(string.IsNullOrEmpty(StringCipher.Decrypt("not a cipher text", "main-key", 256, 16)));
        }

        [Fact]
        public void CryptoJSTextMadeByOpenSslIsDecryptedAndOwnOutputRoundTrips()
        {
            // echo -n 'seed,0,hostseed' | openssl enc -aes-256-cbc -md md5 -a -salt -pass pass:4711
            Assert.Equal("seed,0,hostseed", StringCipher.DecryptCryptoJS("U2FsdGVkX18jOpF0IkGofxn5sDCT794GHGEceirnKQI=", "4711"));

            var cipher = StringCipher.EncryptCryptoJS("backup-key", "pass");
            Assert.StartsWith("U2FsdGVkX1", cipher);
            Assert.Equal("backup-key", StringCipher.DecryptCryptoJS(cipher, "pass"));
        }
    }

    public class PinHelperTests
    {
        [Fact]
        public void TokenPolicyIsMergedIntoTheStricterPolicy()
        {
            var active = new Policy { PinLength = 4, MaxPinRetries = 5, AppIdleLockTimeSeconds = 0, PinLockoutTimeSeconds = 30 };
            var token = new TokenModel { PinSafe = "100000", PinLen = 6, PinReTryLimit = 3, PinLock = 60, AppIdle = 120 };

            var (updateRequired, bioUpdateRequired, merged, policyChanged) = PinHelper.DnIsPolicyUpdateRequired(active, token);

            Assert.True(updateRequired);
            Assert.False(bioUpdateRequired);
            Assert.True(policyChanged);
            Assert.Equal(6, merged.PinLength);
            Assert.Equal(1, merged.MinNumberOfNumbers);
            Assert.Equal(3, merged.MaxPinRetries);
            Assert.Equal(60, merged.PinLockoutTimeSeconds);
            Assert.Equal(120, merged.AppIdleLockTimeSeconds);
        }

        [Fact]
        public void TokenWithoutStricterRulesChangesNothing()
        {
            var active = new Policy { PinLength = 6, MaxPinRetries = 3 };
            var token = new TokenModel { PinSafe = "000000", PinLen = 4, PinReTryLimit = 5 };

            var (updateRequired, _, merged, policyChanged) = PinHelper.DnIsPolicyUpdateRequired(active, token);

            Assert.False(updateRequired);
            Assert.False(policyChanged);
            Assert.Equal(6, merged.PinLength);
            Assert.Equal(3, merged.MaxPinRetries);
        }

        [Fact]
        public void MergeOverRemainingTokensTakesTheStrictest()
        {
            var merged = PinHelper.DnGetMergePolicy(new List<TokenModel>
            {
                new TokenModel { PinSafe = "200000", PinLen = 4, PinReTryLimit = 5 },
                new TokenModel { PinSafe = "010000", PinLen = 8, PinReTryLimit = 0 },
            });

            Assert.Equal(8, merged.PinLength);
            Assert.Equal(2, merged.MinNumberOfNumbers);
            Assert.Equal(1, merged.MinNumberOfLowercaseCharacters);
            Assert.Equal(5, merged.MaxPinRetries);
        }
    }

    public class UriUtilTests
    {
        [Fact]
        public void OtpauthLinkIsDecodedIntoAToken()
        {
            var result = UriUtil.DecodeString(null,
                "otpauth://totp/ACME%20Co:john@example.com?secret=JBSWY3DPEHPK3PXP&issuer=ACME%20Co&algorithm=SHA256&digits=8&period=60", null);

            Assert.Null(result.ErrorMessage);
            Assert.Equal("JBSWY3DPEHPK3PXP", result.Token.Secret);
            Assert.Equal("ACME Co", result.Token.Issuer);
            Assert.Equal(8, result.Token.Digits);
            Assert.Equal(60, result.Token.Period);
            Assert.Equal(OtpHash.Sha256, result.Token.Algorithm);
        }

        [Fact]
        public void EncryptedLinkNeedsTheCodeAndIsDecryptedWithIt()
        {
            const string link = "otpauth://totp/ACME:john?issuer=ACME&encdata=U2FsdGVkX18jOpF0IkGofxn5sDCT794GHGEceirnKQI%3D";

            Assert.True(UriUtil.DecodeString(null, link, null).DecryptRequired);
            Assert.Equal("decrypt_failed", UriUtil.DecodeString(null, link, "0000").ErrorMessage);

            var token = UriUtil.DecodeString(null, link, "4711").Token;
            Assert.Equal("seed", token.Secret);
            Assert.Equal("hostseed", token.Hostsecret);
        }

        [Fact]
        public void BrokenLinksAreRefused()
        {
            Assert.Equal("invalid_qr_code", UriUtil.DecodeString(null, "https://example.com/?secret=JBSWY3DP", null).ErrorMessage);
            Assert.NotNull(UriUtil.DecodeString(null, "otpauth://totp/ACME:john?issuer=ACME", null).ErrorMessage);
            Assert.Equal("invalid_qr_code", UriUtil.DecodeString(null, "mobileid://www.vendor.example/mobileid/install?seed=120009712345678905", null).ErrorMessage);
        }

        [Fact]
        public void MobileIdSerialPastTheIntRangeIsChecked()
        {
            // version 1, check digit of the serial 12345678901, bit mask 00097, seed digits 1234567890, check digit
            var result = UriUtil.DecodeString(null, "mobileid://www.vendor.example/mobileid/install?sn=12345678901&seed=150009712345678902", null);
            Assert.Null(result.ErrorMessage);
            Assert.Equal("12345678901", result.Token.TkSn);
        }
    }
}
