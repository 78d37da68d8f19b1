using System;
using System.Security.Cryptography;
using System.Text;


namespace Ralmefen.SafeId.Base.Helpers
{
    public static class Base64Utils
    {
        public static string CalculateMD5Hash(string input)
        {
            // step 1, calculate MD5 hash from input
            MD5 md5 = MD5.Create();
            // ASCII encoding turns any non-ASCII character into '?' before hashing. The result is
            // 32 uppercase hex characters.
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);

            // step 2, convert byte array to hex string
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("X2"));
            }
            return sb.ToString();
        }

        public static string ByteArrayToBase64String(this byte[] input)
        {
            return Convert.ToBase64String(input);
        }

        public static byte[] Base64StringToByteArray(this string input)
        {
            return Convert.FromBase64String(input);
        }
        /// <summary>
        /// For use in Urls
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string ByteArrayToBase64StringURLSafe(this byte[] input)
        {
            // Produces base64url without padding: '+' becomes '-', '/' becomes '_' and trailing
            // '=' are cut. One byte gives 2 characters instead of 4.
            return Convert.ToBase64String(input).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
        /// <summary>
        /// For use in Urls
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static byte[] Base64StringToByteArrayURLSafe(this string input)
        {
            input = input.Replace('-', '+'); // 62nd char of encoding
            input = input.Replace('_', '/'); // 63rd char of encoding
            // Restores the '=' the URL-safe encoder trims: a remainder of 2 needs "==" and 3 needs
            // "=". A remainder of 1 never comes from encoding whole bytes.
            switch (input.Length % 4) // Pad with trailing '='s
            {
                case 0: break; // No pad chars in this case
                case 1: input += "==="; break; // Three pad chars
                case 2: input += "=="; break; // Two pad chars
                case 3: input += "="; break; // One pad char
            }
            return Convert.FromBase64String(input); // Standard base64 decoder
        }

        public static byte[] GetBytes(this string stringToConvert)
        {
            // UTF-8 is used here, unlike the ASCII encoding used for hashing above.
            return Encoding.UTF8.GetBytes(stringToConvert);
        }

        public static string GetString(this byte[] bytes)
        {
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
