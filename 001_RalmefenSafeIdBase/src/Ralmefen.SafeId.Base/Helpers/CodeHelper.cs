/*
 * Builds random codes from a 52-character set of consonants and digits, drawing each character
 * from a cryptographic generator; backup codes are 32 characters long.
 */
using System;
using System.Security.Cryptography;

namespace Ralmefen.SafeId.Base.Helpers
{
    public static class CodeHelper
    {
        private const string _codeString = "bcdfghjklmnpqrstvwxyzBCDFGHJKLMNPQRSTVWXYZ0123456789";

        public static string GetABackupCode()
        {
            return GetRandomCode(32);
        }

        public static string GetRandomCode(int length)
        {
            string output = "";
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                byte[] buffer = new byte[4];
                for (int i = 0; i < length; i++)
                {
                    output = string.Format("{0}{1}", output, _codeString[GetRandomIndex(rng, buffer, _codeString.Length)]);
                }
            }

            return output;
        }

        private static int GetRandomIndex(RandomNumberGenerator rng, byte[] buffer, int max)
        {
            // Rejection sampling keeps each character equally likely. With max 52, limit is
            // 4294967248, an exact multiple of 52, so the 47 highest uint values are redrawn
            // instead of skewing value % 52.
            uint limit = uint.MaxValue - (uint.MaxValue % (uint)max);
            uint value;
            do
            {
                rng.GetBytes(buffer);
                value = BitConverter.ToUInt32(buffer, 0);
            }
            while (value >= limit);

            return (int)(value % (uint)max);
        }
    }
}
