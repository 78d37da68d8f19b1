/*
 * Declares push notification bookkeeping: adding and deleting tokens by id string, deleting the
 * device, and updating the push token along with its device and push type.
 */
using Ralmefen.SafeID.Common.Models;
using System.Threading.Tasks;

namespace Ralmefen.SafeId.Base.Interfaces
{
    public interface INotificationManageService
    {
        bool AddToken(string tokenIdValue);
        Task<bool> DeleteToken(string tokenIdValue);
        Task DeleteDevice();
        void UpdatePushToken(string token, DeviceType deviceType, PushType pushType);
    }
}
