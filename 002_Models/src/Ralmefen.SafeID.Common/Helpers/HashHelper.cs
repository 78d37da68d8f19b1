using System;
using System.Security.Cryptography;
using System.Text;

namespace Ralmefen.SafeID.Common.Helpers
{
    public static class HashHelper
    {
        // SHA-256 of the UTF-8 text, as upper-case hex. Every client must hash the same way:
        // the result is compared with hashes kept by the server (e.g. Account.BackupKeyHash).
        public static string GetHash(this string value)
        {
            using (var sha256 = SHA256.Create())
            {
                var hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(value));
                return Convert.ToHexString(hash);
            }
        }
    }
}
