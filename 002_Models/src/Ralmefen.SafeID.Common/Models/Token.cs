/*
 * A stored token owned through UserBaseModel.UserId and tied to a device, with its content split
 * into separate name, general, policy, secret and runtime strings. The name, general and runtime
 * parts each carry their own last-updated time while policy and secret do not, alongside flags for
 * deletion, multiple devices, download, notifications and business accounts.
 */
using System;

namespace Ralmefen.SafeID.Common.Models
{
    public class Token : UserBaseModel
    {
        public Guid Id { get; set; }

        public int DeviceId { get; set; }


        public bool ToBeDeleted { get; set; }

        public bool MultipleDeviceAllow { get; set; }

        public DateTimeOffset CreatedTime { get; set; }

        public DateTimeOffset LastNameDataUpdatedTime { get; set; }

        public DateTimeOffset LastGeneralDataUpdatedTime { get; set; }

        public DateTimeOffset LastRuntimeDataUpdatedTime { get; set; }

        public string TokenName { get; set; }

        public string NameData { get; set; }

        public string GeneralData { get; set; }

        public string PolicyData { get; set; }

        public string SecretData { get; set; }

        public string RuntimeData { get; set; }

        public bool Downloadable { get; set; }

        public int BackupKeyRevision { get; set; }

        public bool SendNotifications { get; set; }

        public bool IsBusinessAccount { get; set; }
    }
}
