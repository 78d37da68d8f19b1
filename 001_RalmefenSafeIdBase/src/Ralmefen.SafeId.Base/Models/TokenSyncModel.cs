/*
 * Carries one token through a sync step, together with deletion and update flags, three change
 * flags and how the token was obtained.
 */
using Ralmefen.SafeID.Common.Models;

namespace Ralmefen.SafeId.Base.Models
{
    public class TokenSyncModel
    {
        public bool DeletedToken { get; set; }
        public bool IsUpdate { get; set; }

        public bool NameDataChanged { get; set; }
        public bool GeneralDataChanged { get; set; }
        public bool RuntimeDataChanged { get; set; }
        public TokenGetMode GetMode { get; set; }
        public TokenModel Token { get; set; }
    }
}
