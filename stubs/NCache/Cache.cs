// Stands in for the NCache client (Alachisoft.NCache.Web.Caching: NCache, Cache) and the cache
// server behind it: the entries of each named cache live in the memory of the process that uses it.
using System;
using System.Collections;
using System.Collections.Concurrent;
using Alachisoft.NCache.Runtime;

namespace Alachisoft.NCache.Web.Caching
{
    /// <summary>
    /// InitializeCache gives every caller of one cache id, matched ignoring case, a Cache over the
    /// same dictionary; expired entries are dropped by Get and skipped by SearchEntries, Get renews
    /// sliding expiry, Insert ignores priority, unlike NCache's eviction, and Dispose only detaches
    /// that one Cache.
    /// </summary>
    public static class NCache
    {
        private static readonly ConcurrentDictionary<string, ConcurrentDictionary<string, Cache.Entry>> stores =
            new ConcurrentDictionary<string, ConcurrentDictionary<string, Cache.Entry>>(StringComparer.OrdinalIgnoreCase);

        public static Cache InitializeCache(string cacheId)
        {
            return new Cache(stores.GetOrAdd(cacheId, _ => new ConcurrentDictionary<string, Cache.Entry>()));
        }
    }

    public class Cache : IDisposable
    {
        public static readonly TimeSpan NoSlidingExpiration = TimeSpan.Zero;
        public static readonly DateTime NoAbsoluteExpiration = DateTime.MaxValue;

        internal class Entry
        {
            public object Value;
            public DateTime Absolute;
            public TimeSpan Sliding;
            public DateTime LastUsed;

            public bool Expired(DateTime now)
            {
                return now >= Absolute || (Sliding > TimeSpan.Zero && now - LastUsed >= Sliding);
            }
        }

        private ConcurrentDictionary<string, Entry> store;

        internal Cache(ConcurrentDictionary<string, Entry> store)
        {
            this.store = store;
        }

        private ConcurrentDictionary<string, Entry> Store
        {
            get
            {
                if (store == null) throw new ObjectDisposedException("Cache");
                return store;
            }
        }

        public object Get(string key)
        {
            Entry e;
            var now = DateTime.Now;
            if (!Store.TryGetValue(key, out e)) return null;
            if (e.Expired(now))
            {
                Store.TryRemove(key, out e);
                return null;
            }
            e.LastUsed = now;
            return e.Value;
        }

        public void Insert(string key, object value, DateTime absoluteExpiration, TimeSpan slidingExpiration, CacheItemPriority priority)
        {
            if (value == null) throw new ArgumentNullException("value");
            Store[key] = new Entry { Value = value, Absolute = absoluteExpiration, Sliding = slidingExpiration, LastUsed = DateTime.Now };
        }

        /// <summary>
        /// Runs an object query ("SELECT Namespace.Type WHERE this.a = ? and (this.b = 3 or ...)")
        /// over the stored entries; returns key → value of the entries that match.
        /// </summary>
        public IDictionary SearchEntries(string query, IDictionary values)
        {
            var q = ObjectQuery.Parse(query, values);
            var result = new Hashtable();
            var now = DateTime.Now;
            foreach (var kv in Store)
            {
                if (kv.Value.Expired(now)) continue;
                if (q.Matches(kv.Value.Value)) result[kv.Key] = kv.Value.Value;
            }
            return result;
        }

        public void Dispose()
        {
            store = null;
        }
    }
}
