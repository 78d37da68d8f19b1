/*
 * Stores one policy string for an account, marked local or not, with creation and last-update
 * times held as longs.
 */
using System;


namespace Ralmefen.SafeId.Base.Models
{
    public class PolicyItem
    {
        public Guid Id { get; set; }
        public string AccountName { get; set; }
        public bool IsLocal { get; set; }
        public string PolicyString { get; set; }
        public long CreatedTime { get; set; }
        public long LastUpdatedTime { get; set; }
    }
}
