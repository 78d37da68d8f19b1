/*
 * Carries changes to a user's token, with three flags telling whether the name, general or runtime
 * data changed, and a last-updated time for each of those parts. Unlike Token it has no policy or
 * secret data and no deletion or download flags.
 */
using System;

namespace Ralmefen.SafeID.Common.Models
{
    public class TokenUpdateRequest : UserBaseModel
    {
        public bool NameDataChanged { get; set; }

        public bool GeneralDataChanged { get; set; }

        public bool RuntimeDataChanged { get; set; }

        public Guid Id { get; set; }

        public int DeviceId { get; set; }

        public string TokenName { get; set; }

        public bool IsBusinessAccount { get; set; }

        public string NameData { get; set; }

        public string GeneralData { get; set; }

        public string RuntimeData { get; set; }

        public int BackupKeyRevision { get; set; }

        public bool SendNotifications { get; set; }

        public DateTimeOffset LastNameDataUpdatedTime { get; set; }

        public DateTimeOffset LastGeneralDataUpdatedTime { get; set; }

        public DateTimeOffset LastRuntimeDataUpdatedTime { get; set; }
    }
}
