/*
 * SQLite row keyed by DatabaseVersion, with an AppVersion string beside it.
 */
using SQLite;

namespace Ralmefen.SafeId.Base.Database
{
    public class DbSystemData
    {
        [PrimaryKey]
        public string DatabaseVersion { get; set; }
        public string AppVersion { get; set; }
    }
}
