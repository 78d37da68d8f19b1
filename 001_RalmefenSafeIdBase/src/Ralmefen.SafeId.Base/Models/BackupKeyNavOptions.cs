/*
 * Carries one navigation flag, IsResetCode, as a single options object.
 */
namespace Ralmefen.SafeId.Base.Models
{
    public class BackupKeyNavOptions
    {
        public bool IsResetCode { get; set; }
    }
}
