// Stands in for classic ABP's ICache extensions Get(key, () => value) / GetAsync(key, async () => value), dropped in Abp 10.
using System;
using System.Threading.Tasks;

namespace Abp.Runtime.Caching
{
    public static class LegacyCacheExtensions
    {
        public static TValue Get<TKey, TValue>(this ICache cache, TKey key, Func<TValue> factory)
        {
            // Takes no lock, so concurrent misses may each run the factory; ABP's Get locks.
            var k = key.ToString();
            if (cache.TryGetValue(k, out var cached)) return (TValue)cached;
            var value = factory();
            if (value != null) cache.Set(k, value);
            return value;
        }

        public static async Task<TValue> GetAsync<TKey, TValue>(this ICache cache, TKey key, Func<Task<TValue>> factory)
        {
            var k = key.ToString();
            var cached = await cache.TryGetValueAsync(k);
            if (cached.HasValue) return (TValue)cached.Value;
            var value = await factory();
            if (value != null) await cache.SetAsync(k, value);
            return value;
        }
    }
}
