/*
 * SQLite row keyed by a Guid Id that stores a string Value for an account and a token, together
 * with an authentication method.
 */
using SQLite;
using System;

namespace Ralmefen.SafeId.Base.Database
{
    public class DbKeyVaultBase
    {
        [PrimaryKey]
        public Guid Id { get; set; }

        public Guid AccountId { get; set; }
        public string TokenId { get; set; }
        public string Value { get; set; }
        public string AuthenticationMethod { get; set; }
    }
}
