/*
 * Supplies fixed keychain account and service names, different from HardCodedSettingsDev's, so
 * each keeps its own item.
 */
using Ralmefen.SafeId.Base.Interfaces;

namespace Ralmefen.SafeId.Authenticator.Mc.Services
{
    public class HardCodedSettingsProd : IHardCodedSettings
    {
        public string EncAccountName => "RalmefenMac";

        public string EncServiceName => "safeidclient";
    }
}
