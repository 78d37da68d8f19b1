using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Ralmefen.SafeID.Common.Helpers;

namespace Ralmefen.SafeId.Base.Helpers
{
    public static class StringCipher
    {
        private const int DerivationIterations = 10000;
        private const int CryptoJSKeyLength = 32;
        private const int CryptoJSIvLength = 16;
        private const int CryptoJSSaltLength = 8;
        private static readonly byte[] CryptoJSSaltedPrefix = Encoding.ASCII.GetBytes("Salted__");

        public static string GetHash(string value)
        {
            return HashHelper.GetHash(value);
        }

        // AES-CBC with a key of keySize bits derived from the pass phrase (PBKDF2, SHA-256).
        // The random salt and IV, byteLength bytes each (the IV must be the AES block size, 16),
        // are stored in front of the cipher text: base64(salt + iv + cipher).
        public static string Encrypt(string plainText, string passPhrase, int keySize, int byteLength)
        {
            var saltBytes = RandomNumberGenerator.GetBytes(byteLength);
            var ivBytes = RandomNumberGenerator.GetBytes(byteLength);
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);

            using (var aes = CreateAes(DeriveKey(passPhrase, saltBytes, keySize), ivBytes))
            using (var encryptor = aes.CreateEncryptor())
            {
                var cipherTextBytes = encryptor.TransformFinalBlock(plainTextBytes, 0, plainTextBytes.Length);
                return Convert.ToBase64String(saltBytes.Concat(ivBytes).Concat(cipherTextBytes).ToArray());
            }
        }

        // The inverse of Encrypt. A wrong pass phrase or a broken text gives null, never an exception.
        public static string Decrypt(string cipherText, string passPhrase, int keySize, int byteLength)
        {
            try
            {
                var cipherTextBytesWithSaltAndIv = Convert.FromBase64String(cipherText);
                var saltBytes = cipherTextBytesWithSaltAndIv.Take(byteLength).ToArray();
                var ivBytes = cipherTextBytesWithSaltAndIv.Skip(byteLength).Take(byteLength).ToArray();
                var cipherTextBytes = cipherTextBytesWithSaltAndIv.Skip(byteLength * 2).ToArray();

                using (var aes = CreateAes(DeriveKey(passPhrase, saltBytes, keySize), ivBytes))
                using (var decryptor = aes.CreateDecryptor())
                {
                    var plainTextBytes = decryptor.TransformFinalBlock(cipherTextBytes, 0, cipherTextBytes.Length);

                    // strict decoding: what a wrong key yields is not valid UTF-8
                    return new UTF8Encoding(false, true).GetString(plainTextBytes);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        // OpenSSL / CryptoJS format: base64("Salted__" + salt(8) + cipher), AES-256-CBC,
        // key and IV from the pass phrase by EVP_BytesToKey (MD5, one round).
        public static string EncryptCryptoJS(string plainText, string passPhrase)
        {
            var saltBytes = RandomNumberGenerator.GetBytes(CryptoJSSaltLength);
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);

            using (var aes = CreateCryptoJSAes(passPhrase, saltBytes))
            using (var encryptor = aes.CreateEncryptor())
            {
                var cipherTextBytes = encryptor.TransformFinalBlock(plainTextBytes, 0, plainTextBytes.Length);
                return Convert.ToBase64String(CryptoJSSaltedPrefix.Concat(saltBytes).Concat(cipherTextBytes).ToArray());
            }
        }

        // The inverse of EncryptCryptoJS; throws on a text that is not in that format or on a wrong pass phrase.
        public static string DecryptCryptoJS(string cipherText, string passPhrase)
        {
            var cipherTextBytesWithSalt = Convert.FromBase64String(cipherText);

            if (cipherTextBytesWithSalt.Length < CryptoJSSaltedPrefix.Length + CryptoJSSaltLength ||
                !cipherTextBytesWithSalt.Take(CryptoJSSaltedPrefix.Length).SequenceEqual(CryptoJSSaltedPrefix))
            {
                throw new CryptographicException("not an OpenSSL salted cipher text");
            }

            var saltBytes = cipherTextBytesWithSalt.Skip(CryptoJSSaltedPrefix.Length).Take(CryptoJSSaltLength).ToArray();
            var cipherTextBytes = cipherTextBytesWithSalt.Skip(CryptoJSSaltedPrefix.Length + CryptoJSSaltLength).ToArray();

            using (var aes = CreateCryptoJSAes(passPhrase, saltBytes))
            using (var decryptor = aes.CreateDecryptor())
            {
                var plainTextBytes = decryptor.TransformFinalBlock(cipherTextBytes, 0, cipherTextBytes.Length);
                return Encoding.UTF8.GetString(plainTextBytes);
            }
        }

        private static byte[] DeriveKey(string passPhrase, byte[] saltBytes, int keySize)
        {
            return Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(passPhrase), saltBytes, DerivationIterations,
                HashAlgorithmName.SHA256, keySize / 8);
        }

        private static Aes CreateCryptoJSAes(string passPhrase, byte[] saltBytes)
        {
            var passPhraseBytes = Encoding.UTF8.GetBytes(passPhrase);
            var keyAndIv = new byte[CryptoJSKeyLength + CryptoJSIvLength];
            var block = new byte[0];
            var filled = 0;

            using (var md5 = MD5.Create())
            {
                // EVP_BytesToKey: D_i = MD5(D_(i-1) + passphrase + salt), until key and IV are filled
                while (filled < keyAndIv.Length)
                {
                    block = md5.ComputeHash(block.Concat(passPhraseBytes).Concat(saltBytes).ToArray());
                    var count = Math.Min(block.Length, keyAndIv.Length - filled);
                    Array.Copy(block, 0, keyAndIv, filled, count);
                    filled += count;
                }
            }

            return CreateAes(keyAndIv.Take(CryptoJSKeyLength).ToArray(), keyAndIv.Skip(CryptoJSKeyLength).ToArray());
        }

        private static Aes CreateAes(byte[] key, byte[] iv)
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.KeySize = key.Length * 8;
            aes.Key = key;
            aes.IV = iv;

            return aes;
        }
    }
}
