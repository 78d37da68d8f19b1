/*
 * Declares on-device user verification: a query for which LocalAuthentications kind is supported,
 * and prompts whose outcome is reported both through a bool callback and through a return value.
 */
using Ralmefen.SafeId.Base.Models;
using System.Threading.Tasks;

namespace Ralmefen.SafeId.Base.Interfaces
{
    public interface ILocalAuthenticateService
    {
        bool AuthenticateLocally(System.Action<bool> resultCallback);
        LocalAuthentications CanSupportAuthentication();
        Task<bool> OpenPinAuthentication(string title, string message, System.Action<bool> resultCallback);
        Task<bool> VerifyLocallyAsync(string title, string message, System.Action<bool> resultCallback);
    }
}
