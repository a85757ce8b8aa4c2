/*
 * Saves a grocery list locally, queues it for upload, then drains the queue by posting each
 * pending entry to "api/syncgroceries". SaveAsync writes the list and stamps the Groceries
 * timestamp with the current Unix time. It then wraps the list and timestamp in a serialized
 * request, stores that as a pending item and starts the drain loop. A static flag under a static
 * lock lets only one drain loop run at a time across all instances.
 */
using ValtaVan.Mobile.Services.Interfaces;
using ValtaVan.Models.GroceryList;
using ValtaVan.UILibrary.Services.Interfaces;
using Newtonsoft.Json;
using ValtaVan.Models.Extensions;
using ValtaVan.Mobile.LocalDatabase.Syncing;
using ValtaVan.Mobile.LocalDatabase;
using ValtaVan.Mobile.LocalDatabase.PendingSync;

namespace ValtaVan.Mobile.Services
{
    public class GrocerySyncService : IGrocerySyncService
    {
        private readonly SyncDatabase _syncDatabase;
        private readonly PendingGrocerySyncDatabase _pendingDatabase;
        private readonly ILocalTimestampService _localTimestampService;
        private readonly IHttpClientHelper _httpClientHelper;
        public GrocerySyncService(SyncDatabase syncDatabase, PendingGrocerySyncDatabase pendingDatabase, ILocalTimestampService localTimestampService, IHttpClientHelper httpClientHelper)
        {
            _syncDatabase = syncDatabase;
            _pendingDatabase = pendingDatabase;
            _localTimestampService = localTimestampService;
            _httpClientHelper = httpClientHelper;
        }

        public async Task SaveAsync(ValtaVan.Models.GroceryList.GroceryList groceryList)
        {
            await _syncDatabase.UpsertItemAsync(groceryList.Id, TimestampType.Groceries, groceryList);

            // The same timestamp goes into the timestamp store, the request body and the pending
            // item, so all three carry one value for this save.
            var newLocalTimestamp = DateTime.UtcNow.ToUnixTimestamp();
            await _localTimestampService.SetTimestampAsync(TimestampType.Groceries, newLocalTimestamp);

            var request = new GroceryListRequest()
            {
                GroceryList = groceryList,
                Timestamp = newLocalTimestamp
            };

            var pendingGrocerySyncItem = new PendingGrocerySyncItem
            {
                Timestamp = newLocalTimestamp,
                Value = JsonConvert.SerializeObject(request)
            };
            await _pendingDatabase.UpsertItemAsync(pendingGrocerySyncItem);

            await StartDatabaseSyncAsync();
        }

        /// <summary>
        /// This flag is static, so a save on any instance that arrives while a loop runs returns at
        /// once. Its item is already persisted and waits in the pending store.
        /// </summary>
        private static bool _isSyncRunning = false;
        private static readonly object _syncLock = new object();

        private async Task StartDatabaseSyncAsync()
        {
            lock (_syncLock)
            {
                if (_isSyncRunning)
                {
                    return;
                }
                _isSyncRunning = true;
            }
            try
            {
                while (true)
                {
                    var syncItem = await _pendingDatabase.CleanAndGetNextSyncItemAsync();
                    if (syncItem == null)
                    {
                        return;
                    }
                    await _httpClientHelper.PostAsync(syncItem.Value.Item2, "api/syncgroceries");
                    // Deleting only after the post returns keeps a failed item in the pending
                    // store, where a later sync start tries it again.
                    await _pendingDatabase.DeleteItemAsync(syncItem.Value.Item1);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error during sync: {ex.Message}");
            }
            finally
            {
                lock (_syncLock)
                {
                    _isSyncRunning = false;
                }
            }
        }
    }
}
