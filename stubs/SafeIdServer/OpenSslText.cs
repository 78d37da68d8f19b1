// A small working replacement for the SafeID REST server (stand-in: the real server cannot be had here).
// Reads the pass-phrase protected text that the app sends with Accounts/EmailBackupKey:
// the OpenSSL "Salted__" format that CryptoJS writes (AES-256-CBC, key and IV by EVP_BytesToKey with MD5).
using System.Security.Cryptography;
using System.Text;

namespace SafeIdServer
{
    public static class OpenSslText
    {
        private const int KeyLength = 32;
        private const int IvLength = 16;
        private const int SaltLength = 8;
        private static readonly byte[] SaltedPrefix = Encoding.ASCII.GetBytes("Salted__");

        // The clear text, or null when the text is not in that format or the pass phrase is wrong.
        public static string Decrypt(string cipherText, string passPhrase)
        {
            try
            {
                var data = Convert.FromBase64String(cipherText);
                if (data.Length <= SaltedPrefix.Length + SaltLength || !data.AsSpan(0, SaltedPrefix.Length).SequenceEqual(SaltedPrefix))
                {
                    return null;
                }

                var salt = data.AsSpan(SaltedPrefix.Length, SaltLength).ToArray();
                var cipher = data.AsSpan(SaltedPrefix.Length + SaltLength).ToArray();
                var keyAndIv = DeriveKeyAndIv(Encoding.UTF8.GetBytes(passPhrase), salt);

                using (var aes = Aes.Create())
                {
                    aes.Key = keyAndIv.AsSpan(0, KeyLength).ToArray();
                    var plain = aes.DecryptCbc(cipher, keyAndIv.AsSpan(KeyLength, IvLength), PaddingMode.PKCS7);
                    return new UTF8Encoding(false, true).GetString(plain);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static byte[] DeriveKeyAndIv(byte[] passPhrase, byte[] salt)
        {
            var result = new byte[KeyLength + IvLength];
            var block = Array.Empty<byte>();
            var filled = 0;
            while (filled < result.Length)
            {
                block = MD5.HashData(block.Concat(passPhrase).Concat(salt).ToArray());
                var count = Math.Min(block.Length, result.Length - filled);
                Array.Copy(block, 0, result, filled, count);
                filled += count;
            }

            return result;
        }
    }
}
