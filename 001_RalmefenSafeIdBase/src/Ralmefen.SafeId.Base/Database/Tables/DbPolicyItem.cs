/*
 * SQLite row holding a policy as a string for a named account, keyed by Guid, with a local flag
 * and two timestamps.
 */
using SQLite;
using System;

namespace Ralmefen.SafeId.Base.Database
{
    public class DbPolicyItem
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public string AccountName { get; set; }
        public bool IsLocal { get; set; }
        public string PolicyString { get; set; }
        public long CreatedTime { get; set; }
        public long LastUpdatedTime { get; set; }
    }
}
