/*
 * Keeps the user's recent foods as one JSON list under the "foodhistory" cache key. Reading first
 * awaits the messenger's timestamp task and the sync service's food history initialisation, then
 * returns the list newest first. Adding a food drops any entry with the same id, trims the list to
 * at most 49 entries, stamps the new entry with the current UTC time and appends it. The list is
 * then saved locally, a FoodHistory timestamp is recorded, and the whole list is posted to the
 * server with that same timestamp.
 */
using ValtaVan.Mobile.LocalDatabase;
using ValtaVan.UILibrary.Adapters;
using ValtaVan.UILibrary.Models;
using ValtaVan.UILibrary.Services.Interfaces;
using ValtaVan.Mobile.Services.Interfaces;
using ValtaVan.Models.Extensions;
using ValtaVan.Models.Food;
using ValtaVan.Models.Hash;
using Newtonsoft.Json;

namespace ValtaVan.Mobile.Services;

public class RecentFoodsService : IRecentFoodsService
{
    private readonly CacheItemDatabase _cacheItemDatabase;
    private readonly MauiMessenger _mauiMessenger;
    private readonly IDataSyncService _dataSyncService;
    private readonly IHttpClientHelper _httpClientHelper;
    private readonly ILocalTimestampService _localTimestampService;

    public RecentFoodsService(CacheItemDatabase cacheItemDatabase,
        MauiMessenger mauiMessenger, 
        IDataSyncService dataSyncService,
        IHttpClientHelper httpClientHelper,
        ILocalTimestampService localTimestampService)
    {
        _cacheItemDatabase = cacheItemDatabase;
        _mauiMessenger = mauiMessenger;
        _dataSyncService = dataSyncService;
        _httpClientHelper = httpClientHelper;
        _localTimestampService = localTimestampService;
    }

    public async Task<IReadOnlyList<FoodViewItem>> GetRecentFoods()
    {
        var timestampAndVersion = await _mauiMessenger.TimestampTask;
        await _dataSyncService.InitializeFoodHistory(timestampAndVersion);

        // The cache is read only after the sync initialisation above has finished.
        var cache = await _cacheItemDatabase.GetItemAsync("foodhistory");
        if (cache == null)
        {
            return Array.Empty<FoodViewItem>();
        }

        return JsonConvert.DeserializeObject<List<FoodDetailItem>>(cache.Value)
            .Select(FoodViewItem.Create)
            .OrderByDescending(f => f.Created)
            .ToArray();
    }

    public async Task AddFoodToHistory(FoodViewItem food)
    {
        var cache = await _cacheItemDatabase.GetItemAsync("foodhistory");
        var detailItems = cache == null
            ? new List<FoodDetailItem>()
            : JsonConvert.DeserializeObject<List<FoodDetailItem>>(cache.Value)!;

        var detailItem = food.ToDatabaseModel();

        // Removing the old entry first keeps one entry per food id and moves a re-added food to
        // the newest position.
        FoodDetailItem? deleteHistoryItem = detailItems.FirstOrDefault(h => h.Id == food.Id);
        if (deleteHistoryItem != null)
        {
            detailItems.Remove(deleteHistoryItem);
        }

        // Example: 50 entries with no duplicate lose the oldest, leaving 49, and the add brings it
        // back to 50. If the food was already present, its removal leaves 49 and nothing is
        // trimmed.
        if (detailItems.Count > 49)
        {
            // Descending order followed by Last picks the entry with the smallest Created, the
            // oldest.
            FoodDetailItem lastHistoryItem = detailItems.OrderByDescending(h => h.Created).Last();
            detailItems.Remove(lastHistoryItem);
        }

        detailItem.Created = DateTime.UtcNow;
        detailItems.Add(detailItem);
        var cacheItem = new CacheItem
        {
            Key = "foodhistory",
            Value = JsonConvert.SerializeObject(detailItems)
        };

        await _cacheItemDatabase.UpsertItemAsync(cacheItem);

        // One timestamp is taken after the local save, and that same value is both stored locally
        // and sent with the request.
        var timestamp = DateTime.UtcNow.ToUnixTimestamp();
        await _localTimestampService.SetTimestampAsync(TimestampType.FoodHistory, timestamp);

        var data = new FoodHistoryRequest
        {
            FoodHistory = detailItems,
            Timestamp = timestamp
        };

        await _httpClientHelper.PostAsync(data, "api/foodhistory");
    }
}
