using System;

namespace Ralmefen.SafeId.Base.Helpers
{
    public static class StringHelper
    {
        public static string GetFormattedTime(DateTimeOffset localTime)
        {
            return localTime.ToString("g");
        }

        public static string GetFormattedSyncTime(DateTimeOffset syncedTime)
        {
            return GetFormattedTime(syncedTime.ToLocalTime());
        }
    }
}
