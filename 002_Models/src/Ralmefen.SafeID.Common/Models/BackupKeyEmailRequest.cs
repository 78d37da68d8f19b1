/*
 * Holds one Key string as the whole of this request.
 */
namespace Ralmefen.SafeID.Common.Models
{
    public class BackupKeyEmailRequest
    {
        public string Key { get; set; }
    }
}
