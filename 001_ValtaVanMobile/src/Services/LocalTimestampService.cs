/*
 * Stores per-type sync timestamps and a log date filter as items in the cache item database.
 * Timestamps are kept as strings under the enum name; for example, TimestampType.Groceries is
 * stored under the key "Groceries".
 */
using ValtaVan.Mobile.Services.Interfaces;
using CacheItem = ValtaVan.Mobile.LocalDatabase.CacheItem;


namespace ValtaVan.Mobile.Services
{
    public class LocalTimestampService : ILocalTimestampService
    {
        private readonly LocalDatabase.CacheItemDatabase _cacheItemDatabase;
        public LocalTimestampService(LocalDatabase.CacheItemDatabase cacheItemDatabase)
        {
            _cacheItemDatabase = cacheItemDatabase;
        }
        public async Task<long> GetTimestampAsync(TimestampType type)
        {
            var cachedItem = await _cacheItemDatabase.GetItemAsync(type.ToString());
            // A type that was never set reads as 0. A stored value that is not a valid long makes
            // long.Parse throw.
            return cachedItem == null ? 0 : long.Parse(cachedItem.Value);
        }

        public async Task SetTimestampAsync(TimestampType type, long timestamp)
        {
            var cachedItem = new CacheItem() { Key = type.ToString(), Value = timestamp.ToString() };
            await _cacheItemDatabase.UpsertItemAsync(cachedItem);
        }

        public async Task<DateTime> GetLogDateFilterAsync()
        {
            var cachedItem = await _cacheItemDatabase.GetItemAsync("LogsDateFilter");
            // The filter lives in the item's TTL field. With no stored item, DateTime.MaxValue is
            // returned.
            return cachedItem?.TTL ?? DateTime.MaxValue;
        }

        public async Task SetLogDateFilterAsync(DateTime dateFilter)
        {
            await _cacheItemDatabase.UpsertItemAsync(new CacheItem() { Key = "LogsDateFilter", TTL = dateFilter});
        }
    }
}
