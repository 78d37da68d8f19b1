using System.Security.Cryptography;
using System.Text;
using Ralmefen.SafeId.Base.Util;

namespace Ralmefen.SafeId.Base.Helpers
{
    // Codec of the Ralmefen Mobile ID seed. The clear seed is a string of decimal digits:
    // [0] seed version, [1] check digit of the serial number, [2..6] bit mask,
    // [7..16] the ten seed digits, [17] check digit of the digits 0..16.
    public static class MobileIdUtils
    {
        public static byte[] ToByteArray(string value)
        {
            return Encoding.UTF8.GetBytes(value);
        }

        public static byte[] RC4Crypt(byte[] key, byte[] data)
        {
            return RC4.Encrypt(key, data);
        }

        // An encrypted seed is the clear seed digits RC4-encrypted with the activation or decrypt code.
        public static byte[] DecryptBinary(byte[] key, byte[] data)
        {
            return RC4.Decrypt(key, data);
        }

        public static byte[] GetMD5(byte[] data)
        {
            using (var md5 = MD5.Create())
            {
                return md5.ComputeHash(data);
            }
        }

        public static byte[] GetSHA1(byte[] data)
        {
            using (var sha1 = SHA1.Create())
            {
                return sha1.ComputeHash(data);
            }
        }

        public static int toTINYINT(string digits, int offset, int length)
        {
            return (int)toINT64(digits, offset, length);
        }

        public static int toINT(string digits, int offset, int length)
        {
            return (int)toINT64(digits, offset, length);
        }

        public static long toINT64(string digits, int offset, int length)
        {
            return long.Parse(digits.Substring(offset, length));
        }

        // Luhn check digit of the last "length" decimal digits of the value.
        public static int calcChecksum(long value, int length)
        {
            var sum = 0;
            var doubleDigit = true;

            for (var i = 0; i < length; i++)
            {
                var digit = (int)(value % 10);
                value /= 10;

                if (doubleDigit)
                {
                    digit *= 2;
                    if (digit > 9)
                    {
                        digit -= 9;
                    }
                }

                sum += digit;
                doubleDigit = !doubleDigit;
            }

            return (10 - sum % 10) % 10;
        }
    }
}
