/*
 * Queues pending sync entries in the same SQLite file, each entry a JSON DayMealPlanViewItem keyed
 * by its timestamp. Init opens the connection lazily under a lock, as in LogsDatabase, but with
 * its own semaphore and table. CleanAndGetNextSyncItemAsync picks the next entry to send and drops
 * the other queued entries that share its Id.
 */
using ValtaVan.UILibrary.Models;
using Newtonsoft.Json;
using SQLite;

namespace ValtaVan.Mobile.LocalDatabase.PendingSync;

public class PendingSyncDatabase
{
    private static readonly SemaphoreSlim _semaphore = new(1, 1);
    private SQLiteAsyncConnection _database;

    public PendingSyncDatabase()
    {
    }

    private async Task<SQLiteAsyncConnection> Init()
    {
        if (_database != null)
        {
            return _database;
        }

        await _semaphore.WaitAsync();

        try
        {
            if (_database != null)
            {
                return _database;
            }

            _database = new SQLiteAsyncConnection(Constants.DatabasePath,
                SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache);
            await _database.CreateTableAsync<PendingSyncItem>();
        }
        finally
        {
            _semaphore.Release();
        }

        return _database;
    }

    public async Task<PendingSyncItem> GetItemAsync(long timestamp)
    {
        var database = await Init();

        return await database.Table<PendingSyncItem>().Where(c => c.Timestamp == timestamp).FirstOrDefaultAsync();
    }

    /// <summary>
    /// The oldest entry is chosen unless its Id appears again later; in that case only the newest
    /// entry for that Id is kept and returned. Example: 10(A), 20(B), 30(A), 40(A) deletes 10 and
    /// 30 and returns (40, A); the returned entry stays in the table.
    /// </summary>
    public async Task<(long, DayMealPlanViewItem)?> CleanAndGetNextSyncItemAsync()
    {
        var database = await Init();
        // Every row is read because the Id sits inside the JSON and cannot be filtered in SQL.
        var items = await database.Table<PendingSyncItem>().ToListAsync();
        if (items.Count == 0)
        {
            return null;
        }

        var orderedItems = items
            .Select(i => (i.Timestamp, JsonConvert.DeserializeObject<DayMealPlanViewItem>(i.Value)))
            .OrderBy(i => i.Timestamp).ToArray();

        var itemToSync = orderedItems.First();
        var othersWithId = orderedItems.Where(i => i.Item2.Id == itemToSync.Item2.Id && i.Timestamp != itemToSync.Timestamp).ToList();

        if (othersWithId.Count > 0)
        {
            await DeleteItemAsync(itemToSync.Timestamp);
            // Last after OrderBy picks the newest of the entries with the same Id.
            itemToSync = othersWithId.OrderBy(i => i.Timestamp).Last();
            othersWithId.Remove(itemToSync);

            foreach (var other in othersWithId)
            {
                await DeleteItemAsync(other.Timestamp);
            }
        }

        return itemToSync;
    }

    public async Task<int> UpsertItemAsync(PendingSyncItem newCache)
    {
        var database = await Init();
        var existingItem = await database.Table<PendingSyncItem>().Where(c => c.Timestamp == newCache.Timestamp)
            .FirstOrDefaultAsync();

        // Timestamp is the primary key, so two entries created with the same timestamp overwrite
        // each other.
        return existingItem == null
            ? await database.InsertAsync(newCache)
            : await database.UpdateAsync(newCache);
    }

    public async Task<int> DeleteItemAsync(long timestamp)
    {
        var database = await Init();

        var item = await GetItemAsync(timestamp);
        if (item == null)
        {
            return 1; // if not in database, just report success (without deleting)
        }

        return await database.DeleteAsync(item);
    }
}
