using System;
using System.Collections.Concurrent;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A process-wide cache whose entries expire after a given time. Another program marks every
    /// cache stale by setting the ConfigData key "LastCacheReset"; the server's clock compares that
    /// time with its last refresh and clears the cache.
    /// </summary>
    public static partial class TimedCache
    {
        private class CacheItem
        {
            public object Value;
            public DateTime Expires;
        }

        private static ConcurrentDictionary<string, CacheItem> _Items = new ConcurrentDictionary<string, CacheItem>();

        /// <summary>
        /// Entries added without a time live this long.
        /// </summary>
        private static TimeSpan DefaultTime = new TimeSpan(0, 10, 0);

        public static DateTime LastCacheReset
        {
            get
            {
                DateTime reset;
                return DateTime.TryParse(ConfigData.AppSettings("LastCacheReset"), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out reset) ? reset : DateTime.MinValue;
            }
        }

        /// <summary>
        /// default(T) when the key is missing, expired or holds another type.
        /// </summary>
        public static T RetrieveObject<T>(string key)
        {
            CacheItem item;
            if (_Items.TryGetValue(key, out item))
            {
                if (item.Expires > DateTime.UtcNow)
                    return item.Value is T ? (T)item.Value : default(T);
                _Items.TryRemove(key, out item);
            }
            return default(T);
        }

        public static void AddObjectToCach(string key, object value)
        {
            AddObjectToCach(key, value, DefaultTime);
        }

        public static void AddObjectToCach(string key, object value, TimeSpan time)
        {
            _Items[key] = new CacheItem { Value = value, Expires = DateTime.UtcNow.Add(time) };
        }

        public static bool ContainsKey(string key)
        {
            CacheItem item;
            return _Items.TryGetValue(key, out item) && item.Expires > DateTime.UtcNow;
        }

        public static void RemoveObject(string key)
        {
            CacheItem item;
            _Items.TryRemove(key, out item);
        }

        public static void ClearAll()
        {
            _Items.Clear();
        }
    }
}
