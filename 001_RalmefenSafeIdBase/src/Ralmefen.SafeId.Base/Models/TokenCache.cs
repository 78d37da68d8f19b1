/*
 * Keeps a light record of a token's sync state. It holds the token's identity and display names,
 * its local, deleted and synced flags, how it was obtained, and its backup, download, business and
 * multi-device permissions.
 */
using Ralmefen.SafeID.Common.Models;
using System;

namespace Ralmefen.SafeId.Base.Models
{
    public class TokenCache
    {
        public Guid Id { get; set; }
        public string IssuerOrOrgnaization { get; set; }
        public string AccountName { get; set; }
        public bool DeletedInLocal { get; set; }
        public bool Synced { get; set; }
        public bool InLocal { get; set; }
        public TokenGetMode GetMode { get; set; }

        public bool BackupAllowed { get; set; }
        public bool Downloadable { get; set; }
        public bool IsBusinessAccount { get; set; }
        public bool MultiDeviceAllowed { get; set; }
    }
}
