/*
 * Pairs a token list with one backup key revision, which each token also holds.
 */
using System.Collections.Generic;

namespace Ralmefen.SafeID.Common.Models
{
    public class TokenListResponse
    {
        public List<Token> TokenList { get; set; }

        public int BackupKeyRevision { get; set; }
    }
}
