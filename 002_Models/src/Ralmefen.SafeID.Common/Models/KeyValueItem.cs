/*
 * A settable pair of strings, one key and one value.
 */
namespace Ralmefen.SafeID.Common.Models
{
    public class KeyValueItem
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
