/*
 * SQLite row holding a string Value under a unique string Key, with creation time, expiry time and
 * an expiry flag.
 */
using SQLite;

namespace Ralmefen.SafeId.Base.Database
{
    public class DbKeyValuePair
    {
        [PrimaryKey]
        public string Key { get; set; }
        public string Value { get; set; }
        public long CreatedTime { get; set; }
        public long ExpiryTime { get; set; }
        public bool IsExpire { get; set; }
    }
}
