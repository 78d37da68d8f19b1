/*
 * Holds one KeyHash string as the whole of this request.
 */
namespace Ralmefen.SafeID.Common.Models
{
    public class BackupKeyUpdateRequest
    {
        public string KeyHash { get; set; }
    }
}
