using System;
using Newtonsoft.Json;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.Models;
using Ralmefen.SafeId.Base.Helpers;
using System.Text;
using System.Linq;
using System.Web;

namespace Ralmefen.SafeId.Base.Util
{
    public class UriUtil
    {
        public static string Decode(string url)
        {
            return HttpUtility.UrlDecode(url);
        }

        /// <summary>
        /// Parses the query of an absolute URI and returns one value with any literal "%20"
        /// removed. Every failure yields null: a relative URI, or a missing key, where Get returns
        /// null and Replace then throws.
        /// </summary>
        public static string GetQueryParam(string uri, string key)
        {
            try
            {
                var myUri = new Uri(uri);
                return HttpUtility.ParseQueryString(myUri.Query).Get(key).Replace("%20", string.Empty);

            }
            catch (Exception)
            {
                return null;
            }

        }

        public static string GetDomainId(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return null; 
            }

            string[] strParts = str.Split('\\'); 
            if (strParts.Length == 2) 
            {
                return strParts[0]; 
            }

            return null; 
        }

        /// <summary>
        /// Handles otpauth key URIs in stages. It reads the secret pair (plain query values or an
        /// encrypted encdata bundle) and builds the token from query values with defaults. It then
        /// applies optional encrypted tso settings and rejects expired tokens, empty secrets and
        /// unknown types. The prefix tests are ordinal, so an uppercase scheme gives
        /// invalid_qr_code. Malformed URIs and bad base64 throw inside the try; they are logged and
        /// become unknown_token_error.
        /// </summary>
        public static DecodeTokenModel DecodeString(ILoggerService loggerService, string qrCodeData, string decryptCode)
        {
            if (qrCodeData == null)
            {
                return new DecodeTokenModel
                {
                    ErrorMessage = "invalid_qr_code"
                };
            }
            
            //Follow Ralmefen Mobile ID decryption and decode setup
            if (qrCodeData.StartsWith("mobileid://", StringComparison.Ordinal))
            {
                return DecodeMobileIdToken(qrCodeData, decryptCode);
            }
            else if (!qrCodeData.StartsWith("otpauth://", StringComparison.Ordinal))
            {
                return new DecodeTokenModel
                {
                    ErrorMessage = "invalid_qr_code"
                };
            }
            
            //Follow Google OTP Key Uri Format
            //https://github.com/google/google-authenticator/wiki/Key-Uri-Format
            try
            {
                var uri = new Uri(qrCodeData);
                var path = uri.LocalPath.Trim('/');
                var nameValues = HttpUtility.ParseQueryString(uri.Query);
                var encData = nameValues["encdata"];
                string hostSecret = null;
                string secret = null;
                // encdata replaces the plain secret and hostsecret parameters. Without a decrypt
                // code the method stops early with DecryptRequired.
                if (!string.IsNullOrEmpty(encData))
                {
                    if (string.IsNullOrEmpty(decryptCode))
                    {
                        return new DecodeTokenModel
                        {
                            DecryptRequired = true,
                        };
                    }
                    
                    var decrypt = DecryptString(encData, decryptCode);
                    if (decrypt == null)
                    {
                        return new DecodeTokenModel
                        {
                            ErrorMessage = "decrypt_failed",
                        };
                    }

                    // The decrypted text must have exactly three comma-separated fields, in the
                    // order secret, expiry, host secret.
                    var parts = decrypt.Split(',');
                    if (parts.Length != 3)
                    {
                        return new DecodeTokenModel
                        {
                            ErrorMessage = "decrypted_data_invalid"
                        };
                    }
                    hostSecret = parts[2];
                    secret = parts[0];
                    // A missing or unparseable expiry yields 0, which skips this check. Otherwise
                    // the expiry is compared with local-time ticks.
                    var qrExpiryTime = GetExpiryTime(parts[1]);
                    if (qrExpiryTime != 0 && DateTime.Now.Ticks > qrExpiryTime)
                    {
                        return new DecodeTokenModel
                        {
                            ErrorMessage = "qr_code_expired"
                        };
                    }
                }
                else
                {
                    hostSecret = nameValues["hostsecret"];
                    secret = nameValues["secret"];
                }

                // Missing or unparseable values fall back to defaults: 6 digits, period 30,
                // counter and display 0, tap off, and Sha1 when the algorithm is absent or
                // unrecognised. Issuer and orgid are URL-decoded.
                var token = new TokenModel
                {
                    Algorithm = GetAlgorithm(nameValues["algorithm"]),
                    Appicon = nameValues["appicon"],
                    Applogo = nameValues["applogo"],
                    Appurl = nameValues["appurl"],
                    Counter = ParseIntValue(nameValues["counter"]),
                    Digits = ParseIntValue(nameValues["digits"], 6),
                    Hostsecret = hostSecret,
                    Issuer = RemoveUrlEncode(nameValues["issuer"]),
                    OtpDsp = ParseIntValue(nameValues["otpdsp"]),
                    OtpTap = ParseBoolValue(nameValues["otptap"], false),
                    Period = ParseIntValue(nameValues["period"], 30),
                    OrganisationId = RemoveUrlEncode(nameValues["orgid"]),
                    Secret = secret,
                    TkSn = nameValues["tksn"],
                };

                //Follow ralmefenasi's format from the TokenModel (backend)
                var tso = nameValues["tso"];
                if (!string.IsNullOrEmpty(tso))
                {
                    // tso is base64 text decrypted with RC4 under a key built from a fixed prefix
                    // plus OrganisationId, so the orgid parameter feeds the key.
                    var bSeed = MobileIdUtils.ToByteArray("YOUR_TSO_KEY_SEED" + token.OrganisationId);
                    var bTSO = Convert.FromBase64String(tso);
                    var dTSO = MobileIdUtils.RC4Crypt(bSeed, bTSO);
                    var sTSO = Encoding.UTF8.GetString(dTSO);
                    if (!string.IsNullOrEmpty(sTSO))
                    {
                        string[] sTSOs = sTSO.Split(',');
                        // Fields are applied only when there are exactly ten, in this order:
                        // expiry, TkBak, TkMtd, unlock mode, PinLen, PinSafe, PinLife, retry
                        // limit, PinLock, AppIdle. Any other count leaves these properties as
                        // TokenModel initialises them.
                        if (sTSOs.Length == 10)
                        {
                            token.TkExp = GetExpiryTime(sTSOs[0]);
                            token.TkBak = ParseBoolValue(sTSOs[1], true);
                            token.TkMtd = ParseBoolValue(sTSOs[2], true);
                            token.TkAuth = GetLocalAuthMode(sTSOs[3]);
                            token.PinLen = ParseIntValue(sTSOs[4], 1);
                            token.PinSafe = sTSOs[5];
                            token.PinLife = ParseIntValue(sTSOs[6]);
                            token.PinReTryLimit = ParseIntValue(sTSOs[7]);
                            token.PinLock = ParseIntValue(sTSOs[8]);
                            token.AppIdle = ParseIntValue(sTSOs[9]);
                        }
                    }
                }
                else
                {
                    // Without tso, every setting is set explicitly: no expiry, TkBak and TkMtd
                    // true, UnlockMode.None, and zero PIN and idle values.
                    token.TkExp = 0;
                    token.TkBak = true;
                    token.TkMtd = true;
                    token.TkAuth = UnlockMode.None;
                    token.PinLen = 0;
                    token.PinSafe = null;
                    token.PinLife = 0;
                    token.PinReTryLimit = 0;
                    token.PinLock = 0;
                    token.AppIdle = 0;
                }
                
                // TkExp of 0 means no expiry. A positive value is compared with UTC ticks.
                if (token.TkExp > 0)
                {
                    if (token.TkExp < DateTime.UtcNow.Ticks)
                    {
                        return new DecodeTokenModel
                        {
                            ErrorMessage = "token_expired"
                        };
                    }
                }

                // This check runs after every secret source has been read, so a URI with neither
                // encdata nor a secret parameter is refused here.
                if (string.IsNullOrEmpty(token.Secret))
                {
                    return new DecodeTokenModel
                    {
                        ErrorMessage = "secret_empty"
                    };
                }

                token.AccountName = RemoveUrlEncode(path);

                // The authority comparison ignores case, so "TOTP" and "totp" both map to Totp.
                // Any other authority gives invalid_otp_type.
                if (string.Compare(uri.Authority, "totp", true) == 0)
                {
                    token.Type = OtpType.Totp;
                }
                else if (string.Compare(uri.Authority, "hotp", true) == 0)
                {
                    token.Type = OtpType.Hotp;
                }
                else
                {
                    return new DecodeTokenModel
                    {
                        ErrorMessage = "invalid_otp_type"
                    };
                }

                return new DecodeTokenModel
                {
                    Token = token,
                };
            }
            catch (Exception ex)
            {
                loggerService.Error("TokenDecode", ex);
                return new DecodeTokenModel
                {
                    ErrorMessage = "unknown_token_error"
                };
            }
        }

        private static DecodeTokenModel DecodeMobileIdToken(string qrCodeData, string decryptCode)
        {
            if (!Uri.TryCreate(qrCodeData, UriKind.Absolute, out var uri))
            {
                return new DecodeTokenModel
                {
                    ErrorMessage = "invalid_qr_code"
                };
            }
            var path = uri.LocalPath.Trim('/');
            var nameValues = HttpUtility.ParseQueryString(uri.Query);
            
            //Collect the token seed first
            string seed = nameValues["seed"];
            if (string.IsNullOrEmpty(seed))
            {
                return new DecodeTokenModel
                {
                    ErrorMessage = "empty_seed"
                };
            }

            //Basically prove the seed has been encrypted by checking if characters in the seed are all numbers
            bool isEncrypted = seed.Any(i => !char.IsDigit(i));

            //If encrypted, collect the decrypt code
            string decrCode = null;
            // A seed containing any non-digit is treated as encrypted. The "ac" link parameter
            // takes precedence over the caller's decryptCode. Only when both are missing does the
            // method ask for a code.
            if (isEncrypted)
            {
                if (string.IsNullOrEmpty(nameValues["ac"]))
                {
                    //If app decrypt code not provided, the decrypt code is provided
                    if (string.IsNullOrEmpty(decryptCode))
                    {
                        return new DecodeTokenModel
                        {
                            DecryptRequired = true,
                        };
                    }
                    //Mobile ID QRcode decrypt code
                    else
                    {
                        decrCode = decryptCode;
                    }
                }
                else 
                {
                    //App decrypt code is provided
                    decrCode = nameValues["ac"];
                }
            }

            string accName;
            if (string.IsNullOrEmpty(nameValues["accountname"]))
            {
                accName = "MobileID Token";
            }
            else
            {
                accName = nameValues["accountname"];
            }

            //Prepare the token model
            TokenModel token = new TokenModel();

            token.TkSn = nameValues["sn"];
            if (!long.TryParse(token.TkSn, out long serialNumber))
            {
                return new DecodeTokenModel
                {
                    ErrorMessage = "invalid_qr_code"
                };
            }

            //Follow the Mobile ID QR Code and Deep Link structure and decode the hex string after seed and/or extra are retrieved and decrypted
            try
            {
                // Decryption, field reads and hashing share one try. A wrong code, bad base64 or a
                // too-short seed all end as seed_data_failed_decrypt_failed.
                string seedClear;
                if (!isEncrypted)
                {
                    //Seed binaries are not encrypted
                    seedClear = seed;
                }
                else
                {
                    //Seed binaries are encrypted
                    byte[] bDecode = Convert.FromBase64String(seed);
                    seedClear = DecodeTokenData(decrCode, bDecode);
                }

                //TINYINT - 1    - seedVer
                int seedVer = MobileIdUtils.toTINYINT(seedClear, 0, 1); 

                //TINYINT - 1    - checkSum
                int checkSumCompare = MobileIdUtils.calcChecksum(serialNumber, token.TkSn.Length);
                // The value at offset 1 must equal calcChecksum over sn's numeric value and its
                // length, which ties the seed to its serial number.
                int checkSum = MobileIdUtils.toTINYINT(seedClear, 1, 1);
                if (checkSum != checkSumCompare)
                    return new DecodeTokenModel
                    {
                        ErrorMessage = "checksum_not_match"
                    };

                //TINYINT - 1    - bytecheckSum
                int bytecheckSum = MobileIdUtils.toTINYINT(seedClear, 17, 1);
                // The second checksum treats the first 17 positions as one INT64 and must match
                // the value read at offset 17.
                long lCheckSum = MobileIdUtils.toINT64(seedClear, 0, 17);
                checkSumCompare = MobileIdUtils.calcChecksum(lCheckSum, 17);
                if (bytecheckSum != checkSumCompare)
                    return new DecodeTokenModel
                    {
                        ErrorMessage = "checksum_not_match"
                    };

                //INT - 5 - bitMask

                //Determine the type of token
                int bitMask = MobileIdUtils.toINT(seedClear, 2, 5);
                string tokenType = null;
                // bitType is 0–3, meaning CB, TB, CR or CT. Version 1 seeds map CB and TB onto
                // HOTP and TOTP, and only those two types pass the check below.
                int bitType = (bitMask & 0x03);
                TOKEN_TYPE tt = (TOKEN_TYPE)bitType;
                if (seedVer == 1)
                {
                    if (tt == TOKEN_TYPE.CB)
                        tt = TOKEN_TYPE.HOTP;
                    else if (tt == TOKEN_TYPE.TB)
                        tt = TOKEN_TYPE.TOTP;
                }
                if (tt == TOKEN_TYPE.HOTP)
                {
                    //HOTP uri scheme is otpauth://hotp
                    token.Type = OtpType.Hotp;
                }
                else if (tt == TOKEN_TYPE.TOTP)
                {
                    //TOTP uri scheme is otpauth://totp
                    token.Type = OtpType.Totp;
                }
                else
                {
                    return new DecodeTokenModel
                    {
                        ErrorMessage = "unsupported_token_type_mobileid"
                    };
                }

                //Determine if host secret is present
                bool hasHost = (bitMask & 0x08) != 0;

                //Determine OTP length (token.Digits)
                int otpLen = (bitMask & 0xE0) >> 5;
                // Three length bits give 5 to 12 digits.
                token.Digits = otpLen + 5;

                //Determine OTP display time (token.OtpDsp)
                int otpDsp = (bitMask & 0x300) >> 8;
                // Two display bits give 30, 60, 90 or 120.
                token.OtpDsp = (otpDsp + 1) * 30;

                //Determine OTP generation interval (token.Period)
                int otpIntv = (bitMask & 0xC00) >> 10;
                // Two interval bits give 60, 120, 180 or 240.
                token.Period = (otpIntv + 1) * 60;

                //Determine the OCRA suite string
                string ocraSuite = null;
                if ((tt == TOKEN_TYPE.HOTP) || (tt == TOKEN_TYPE.CB))
                    ocraSuite = "OCRA-1:HOTP-SHA1-6:C-QN08";
                else if (tt == TOKEN_TYPE.TOTP)
                    ocraSuite = "OCRA-1:HOTP-SHA1-6:QN08-T1M";

                //Generate the hash for host secret, if needed
                byte[] b_SeedClear = MobileIdUtils.ToByteArray(seedClear.Substring(7, 10));
                // Both secrets come from the same 10 seed characters at offset 7. MD5's 16 bytes
                // encode to 26 Base32 characters for the host secret, and SHA-1's 20 bytes to 32
                // characters for the user secret.
                if (hasHost)
                {
                    byte[] md5 = MobileIdUtils.GetMD5(b_SeedClear);
                    token.Hostsecret = Base32.Encode(md5, false);
                }

                //Generate the hash for user secret
                byte[] sha1 = MobileIdUtils.GetSHA1(b_SeedClear);
                token.Secret = Base32.Encode(sha1, false);

                token.MobileIdVersion = seedVer;
                token.OCRASuite = ocraSuite;
                token.AccountName = accName;
                
                //follow from the TokenModel backend for the templates below
                token.Applogo = "ralmefenlogo_black";
                token.Appicon = "ic_dualshiled_black";
                token.TkBak = true;
                token.TkMtd = true;
            }
            catch (Exception)
            {
                //Mobile ID token seed data could not be decrypted
                return new DecodeTokenModel
                {
                    ErrorMessage = "seed_data_failed_decrypt_failed"
                };
            }

            return new DecodeTokenModel
            {
                Token = token,
            };
        }
        
        //Ralmefen Mobile ID decryption method
        public static string DecodeTokenData(string enckey, byte[] bin)
        {
            // The key string goes through MobileIdUtils.ToByteArray before decryption, and the
            // output is read as UTF-8. Failures propagate, and in DecodeMobileIdToken they are
            // caught by the surrounding try.
            byte[] decrypted = MobileIdUtils.DecryptBinary(MobileIdUtils.ToByteArray(enckey), bin);
            return Encoding.UTF8.GetString(decrypted);
        }
        
        /// <summary>
        /// A non-empty imageUrl is returned unchanged. Only a null or empty one falls back to a
        /// name-based guess.
        /// </summary>
        public static string CheckForKnownPlatformImages(IPlatformService platformService, TokenModel token, string imageUrl, bool smallIcon)
        {
            if (!string.IsNullOrEmpty(imageUrl))
            {
                return imageUrl;
            }

            return CheckForKnownImages(token, imageUrl, smallIcon);
        }

        /// <summary>
        /// Picks the first non-empty of Issuer, OrganisationName and AccountName, returning null
        /// for a null token or when none is set. It lowercases that name and matches it against a
        /// few provider names, and smallIcon chooses the icon rather than the logo resource. With
        /// no match, imageUrl is returned, and when called from CheckForKnownPlatformImages it is
        /// already null or empty.
        /// </summary>
        private static string CheckForKnownImages(TokenModel token, string imageUrl, bool smallIcon)
        {
            string name;
            if (string.IsNullOrEmpty(token?.Issuer))
            {
                if (string.IsNullOrEmpty(token?.OrganisationName))
                {
                    if (string.IsNullOrEmpty(token?.AccountName))
                    {
                        return null;
                    }
                    name = token.AccountName;
                }
                else
                {
                    name = token.OrganisationName;
                }
            }
            else
            {
                name = token.Issuer;
            }

            name = name.ToLower();
            if (name.Contains("google") || name.Contains("gmail"))
            {
                if (smallIcon)
                {
                    return "google_icon";
                }
                else
                {
                    return "google_logo";
                }
            }
            else if (name.Contains("microsoft") || name.Contains("outlook"))
            {
                if (smallIcon)
                {
                    return "ms_icon";
                }
                else
                {
                    return "ms_logo";
                }
            }
            else if (name.Contains("ralmefensecurity") || name.Contains("ralmefen security"))
            {
                if (smallIcon)
                {
                    return "ic_dualshiled_black";
                }
                else
                {
                    return "ralmefenlogo_black";
                }
            }

            return imageUrl;
        }

        /// <summary>
        /// Any exception from StringCipher.DecryptCryptoJS becomes null, which DecodeString reports
        /// as decrypt_failed.
        /// </summary>
        private static string DecryptString(string value, string key)
        {
            try
            {
                return StringCipher.DecryptCryptoJS(value, key);
            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// Null or empty input is returned as is. Otherwise HttpUtility.UrlDecode decodes it, which
        /// also turns '+' into a space.
        /// </summary>
        public static string RemoveUrlEncode(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }
            return HttpUtility.UrlDecode(input);
        }

        /// <summary>
        /// Only the exact all-upper or all-lower spellings match. "Sha256" or null fall through to
        /// Sha1.
        /// </summary>
        private static OtpHash GetAlgorithm(string algo)
        {
            switch (algo)
            {
                case "SHA1":
                case "sha1":
                    return OtpHash.Sha1;
                case "SHA256":
                case "sha256":
                    return OtpHash.Sha256;
                case "SHA512":
                case "sha512":
                    return OtpHash.Sha512;
            }

            return OtpHash.Sha1;
        }

        /// <summary>
        /// Parses with DateTime.TryParse under the current culture and returns Ticks. Empty or
        /// unparseable text gives 0, which callers treat as no expiry.
        /// </summary>
        private static long GetExpiryTime(string expTime)
        {
            if (string.IsNullOrEmpty(expTime))
            {
                return 0;
            }

            if (DateTime.TryParse(expTime, out DateTime dtval))
            {
                return dtval.Ticks;
            }

            return 0;
        }

        /// <summary>
        /// Matches any, pin or bio ignoring case. Empty or other text gives None.
        /// </summary>
        private static UnlockMode GetLocalAuthMode(string authMode)
        {
            if (string.IsNullOrEmpty(authMode))
            {
                return UnlockMode.None;
            }

            if (string.Compare(authMode, "any", true) == 0)
            {
                return UnlockMode.Any;
            }

            if (string.Compare(authMode, "pin", true) == 0)
            {
                return UnlockMode.Pin;
            }

            if (string.Compare(authMode, "bio", true) == 0)
            {
                return UnlockMode.Bio;
            }

            return UnlockMode.None;
        }

        /// <summary>
        /// Missing or non-numeric text, such as digits "abc", returns the caller's default (6 for
        /// digits), while "8" gives 8.
        /// </summary>
        private static int ParseIntValue(string value, int defaultVal = 0)
        {
            if (string.IsNullOrEmpty(value))
            {
                return defaultVal;
            }

            if (int.TryParse(value, out int result))
            {
                return result;
            }

            return defaultVal;
        }

        /// <summary>
        /// Returns true for "1", and honours any true/false spelling that bool.TryParse accepts.
        /// Other integers count as true only when they equal 1, so "01" is true and "2" is false.
        /// Anything else returns the default.
        /// </summary>
        private static bool ParseBoolValue(string value, bool defaultValue)
        {
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }

            if (value == "1")
            {
                return true;
            }

            if (bool.TryParse(value, out bool result))
            {
                return result;
            }

            if (int.TryParse(value, out int result2))
            {
                return result2 == 1;
            }

            return defaultValue;
        }

        /// <summary>
        /// Declaration order puts CB, TB, CR and CT at 0–3, matching the two-bit type field from
        /// the seed bit mask. HOTP and TOTP sit at 4 and 5, which that field alone cannot produce.
        /// </summary>
        public enum TOKEN_TYPE
        {
            CB, //Calculator Based HOTP Token (CB)
            TB, //Timer Based TOTP Token (TB)
            CR, //Challenge and Response based HOTP Token (CR)
            CT, //Text Based HOTP Token (CT) and PIN (CP)

            HOTP, //HOTP Token
            TOTP, //TOTP Token
        }

        public enum TOKEN_STATUS
        {
            INACTIVE,
            ACTIVE,
            UNSYNC,
        }

        /// <summary>
        /// The flags add 3, 2 and 1, plus a base of 5, giving 5 to 11. For example, v1 and v3 set
        /// give 9.
        /// </summary>
        private static int GetMobileIdTokenLenght(bool v1, bool v2, bool v3)
        {
            int output = 0;
            if (v1) output = output + 3;
            if (v2) output = output + 2;
            if (v3) output = output + 1;

            return output + 5;
        }

        /// <summary>
        /// Gives the same values as the display bits in DecodeMobileIdToken: v1 adds 1, v2 adds 2,
        /// and (n + 1) * 30 gives 30 to 120.
        /// </summary>
        private static int GetMobileIdDisplayTime(bool v1, bool v2)
        {
            int output = 0;
            if (v1) output = output + 1;
            if (v2) output = output + 2;

            return (output + 1) * 30;
        }

        /// <summary>
        /// Uses the same weighting times 60, giving 60 to 240, like the interval bits.
        /// </summary>
        private static int GetMobileIdTimeInterval(bool v1, bool v2)
        {
            int output = 0;
            if (v1) output = output + 1;
            if (v2) output = output + 2;

            return (output + 1) * 60;
        }
    }
}
