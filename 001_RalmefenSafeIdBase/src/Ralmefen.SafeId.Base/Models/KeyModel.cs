/*
 * Stores one key value tied to an account and a token, together with its authentication method.
 */
using System;


namespace Ralmefen.SafeId.Base.Models
{
    public class KeyModel
    {
        public Guid Id { get; set; }
        public Guid AccountId { get; set; }
        public string TokenId { get; set; }
        public string Value { get; set; }
        public string AuthenticationMethod { get; set; }
    }
}
