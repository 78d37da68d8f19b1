/*
 * SQLite row holding one DefaultValues string per account, keyed by the account Guid.
 */
using SQLite;
using System;

namespace Ralmefen.SafeId.Base.Database
{
    public class DbPreferenceItem
    {
        [PrimaryKey]
        public Guid AccountId { get; set; }
        public string DefaultValues { get; set; }
    }
}
