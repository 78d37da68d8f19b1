/*
 * Implements the RC4 stream cipher. A key schedule permutes the bytes 0 to 255, then a running
 * generator XORs each data byte with a keystream byte. XOR with the same keystream undoes itself,
 * so Encrypt and Decrypt run the same routine. The string overloads take a hex key and convert
 * UTF-8 text to and from Base64.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralmefen.SafeId.Base.Util
{
    public static class RC4
    {
        #region Public Methods
        public static string Encrypt(string hexKey, string utfData)
        {
            return Convert.ToBase64String(Encrypt(StringToByteArray(hexKey), System.Text.Encoding.UTF8.GetBytes(utfData)));
        }

        public static string Decrypt(string hexKey, string base64Data)
        {
            return System.Text.Encoding.UTF8.GetString(Encrypt(StringToByteArray(hexKey), Convert.FromBase64String(base64Data)));
        }

        public static byte[] Encrypt(byte[] key, byte[] data)
        {
            return EncryptOutput(key, data).ToArray();
        }

        public static byte[] Decrypt(byte[] key, byte[] data)
        {
            return EncryptOutput(key, data).ToArray();
        }
        #endregion

        #region Private Methods
        private static byte[] EncryptInitalize(byte[] key)
        {
            var s = Enumerable.Range(0, 256).Select(i => (byte)i).ToArray();

            for (int i = 0, j = 0; i < 256; i++)
            {
                // Key bytes repeat cyclically, and a zero-length key makes the modulo throw. With
                // key {1, 2}, i=0 gives j=1 and swaps s[0] and s[1]; i=1 gives j=3, so s begins 1,
                // 3, 2, 0.
                j = (j + key[i % key.Length] + s[i]) & 255;
                Swap(s, i, j);
            }

            return s;
        }

        private static IEnumerable<byte> EncryptOutput(byte[] key, IEnumerable<byte> data)
        {
            var s = EncryptInitalize(key);
            int i = 0;
            int j = 0;

            // The sequence is lazy and changes s, i and j as it is read, so it must be enumerated
            // exactly once; the public methods do this with ToArray.
            return data.Select((b) =>
            {
                i = (i + 1) & 255;
                j = (j + s[i]) & 255;
                Swap(s, i, j);
                return (byte)(b ^ s[(s[i] + s[j]) & 255]);
            });
        }

        private static void Swap(byte[] s, int i, int j)
        {
            var c = s[i];
            s[i] = s[j];
            s[j] = c;
        }

        public static byte[] StringToByteArray(string hex)
        {
            // Takes two hex digits per byte, so "0aff" gives {0x0A, 0xFF}; an odd length makes the
            // last Substring throw.
            return Enumerable.Range(0, hex.Length)
                      .Where(x => x % 2 == 0)
                      .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                      .ToArray();
        }
        #endregion
    }
}
