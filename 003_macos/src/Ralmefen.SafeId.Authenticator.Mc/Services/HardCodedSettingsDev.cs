/*
 * Supplies fixed keychain account and service names, different from HardCodedSettingsProd's, so
 * each keeps its own item.
 */
using Ralmefen.SafeId.Base.Interfaces;

namespace Ralmefen.SafeId.Authenticator.Mc.Services
{
    public class HardCodedSettingsDev : IHardCodedSettings
    {
        public string EncAccountName => "RalmefenMacDev";

        public string EncServiceName => "safeidclientdev";
    }
}
