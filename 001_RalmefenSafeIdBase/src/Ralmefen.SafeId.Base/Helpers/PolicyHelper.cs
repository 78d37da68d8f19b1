using System.Threading.Tasks;
using Newtonsoft.Json;
using Ralmefen.SafeId.Base.Database;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Models;

namespace Ralmefen.SafeId.Base.Helpers
{
    public static class PolicyHelper
    {
        public static async Task SetupActivePolicy(IPlatformService platformService, ILocalDatabaseService localDatabaseService)
        {
            var activePolicy = await localDatabaseService.GetKeyValueAsync(DbConstants.ActivePolicyKey).ConfigureAwait(false);

            Policy policy = null;
            if (!string.IsNullOrEmpty(activePolicy?.Value))
            {
                policy = JsonConvert.DeserializeObject<Policy>(activePolicy.Value);
            }

            platformService.ActivePolicy = policy ?? new Policy();
        }
    }
}
