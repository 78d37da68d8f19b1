using System.Threading.Tasks;

namespace Ralmefen.SafeId.Base.Interfaces
{
    public interface ICodeScanService
    {
        Task<string> ScanQRCodeAsync();
    }
}
