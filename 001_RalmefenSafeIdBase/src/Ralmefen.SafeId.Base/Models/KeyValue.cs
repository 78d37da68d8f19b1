/*
 * A keyed string value with creation and expiry times held as longs, plus an expired flag.
 */
namespace Ralmefen.SafeId.Base.Models
{
    public class KeyValue
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public long CreatedTime { get; set; }
        public long ExpiryTime { get; set; }
        public bool IsExpire { get; set; }
    }
}
