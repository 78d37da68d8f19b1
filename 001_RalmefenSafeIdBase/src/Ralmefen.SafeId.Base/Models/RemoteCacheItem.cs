/*
 * Generic list of cached items, stamped with the time they were synced.
 */
using System;
using System.Collections.Generic;


namespace Ralmefen.SafeId.Base.Models
{
    public class RemoteCacheItem<T>
    {
        public DateTimeOffset SyncedTime { get; set; }
        public List<T> Data { get; set; }
    }
}
