/*
 * Queues grocery list requests waiting to be sent, each row keyed by a timestamp and holding the
 * request as JSON. CleanAndGetNextSyncItemAsync reads every row, picks the oldest, and if later
 * rows carry the same grocery list id it deletes the older ones and returns the newest instead.
 * This way only the latest state of each list is handed out. Init lazily opens the shared database
 * file and creates the table under a static semaphore, as the other local databases do.
 */
using ValtaVan.Models.GroceryList;
using Newtonsoft.Json;
using SQLite;

namespace ValtaVan.Mobile.LocalDatabase.PendingSync;

public class PendingGrocerySyncDatabase
{
    /// <summary>
    /// This lock belongs to this class alone, so it only serialises this class's own Init.
    /// </summary>
    private static readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

    private SQLiteAsyncConnection? _database;

    public PendingGrocerySyncDatabase()
    {
    }

    private async Task<SQLiteAsyncConnection> Init()
    {
        if (_database is not null)
        {
            return _database;
        }

        await _semaphore.WaitAsync();
        try
        {
            if (_database is not null)
            {
                return _database;
            }
            _database = new SQLiteAsyncConnection(Constants.DatabasePath, Constants.Flags);

            await _database.CreateTableAsync<PendingGrocerySyncItem>();
        }
        finally
        {
            _semaphore.Release();
        }

        return _database;
    }

    public async Task<PendingGrocerySyncItem?> GetItemAsync(long timestamp)
    {
        var db = await Init();
        return await db.Table<PendingGrocerySyncItem>().Where(c => c.Timestamp == timestamp).FirstOrDefaultAsync();
    }

    /// <returns>
    /// Returns the next pending (first/oldest) of the PendingGrocerySyncItem,
    /// With "duplicates" removed so only the newest "unique" one exists
    /// in the table of PendingGrocerySyncItem
    /// </returns>
    public async Task<(long Timestamp, GroceryListRequest request)?> CleanAndGetNextSyncItemAsync()
    {
        var db = await Init();
        var pendingItems = await db.Table<PendingGrocerySyncItem>().ToListAsync();

        if (pendingItems.Count == 0)
        {
            return null;
        }

        // Sorted ascending, so First below is the oldest queued request.
        var pendingWithTimestamp = pendingItems
            .Select(i => (Timestamp: i.Timestamp, Request: JsonConvert.DeserializeObject<GroceryListRequest>(i.Value)))
            .OrderBy(i => i.Timestamp)
            .ToArray();

        var itemToSync = pendingWithTimestamp.First();

        // Example: rows 10 (list A), 20 (list B), 30 (list A) and 40 (list A) give oldest 10 and
        // others 30 and 40.
        var othersWithId = pendingWithTimestamp
            .Where(i => i.Request.GroceryList.Id == itemToSync.Request.GroceryList.Id && i.Timestamp != itemToSync.Timestamp)
            .ToList();

        if (othersWithId.Count > 0)
        {
            await DeleteItemAsync(itemToSync.Timestamp);

            // Continuing the example: row 10 is deleted and row 40 is picked, then row 30 is
            // deleted. Row 20 for list B stays for a later call, and (40, request) is returned.
            itemToSync = othersWithId.OrderBy(i => i.Timestamp).Last();
            
            othersWithId.Remove(itemToSync);
            foreach (var other in othersWithId)
            {
                await DeleteItemAsync(other.Timestamp);
            }
        }

        return (itemToSync.Timestamp, itemToSync.Request);
    }

    public async Task<int> UpsertItemAsync(PendingGrocerySyncItem newCache)
    {
        var db = await Init();
        var existingCache = await db
            .Table<PendingGrocerySyncItem>()
            .Where(c => c.Timestamp == newCache.Timestamp)
            .FirstOrDefaultAsync();

        // Whether to insert or update is chosen by looking up the timestamp, so a second item with
        // the same timestamp overwrites the first.
        return existingCache == null
            ? await db.InsertAsync(newCache)
            : await db.UpdateAsync(newCache);
    }


    public async Task<int> DeleteItemAsync(long timestamp)
    {
        var db = await Init();
        var existingItem = await GetItemAsync(timestamp);
        if (existingItem == null)
        {
            // A missing timestamp returns 1, as a real delete of one row would.
            return 1;
        }
        return await db.DeleteAsync(existingItem);
    }
}

[Table("PendingGrocerySyncItem")]
public class PendingGrocerySyncItem
{
    [PrimaryKey]
    public long Timestamp { get; set; }

    public string? Value { get; set; }
}
