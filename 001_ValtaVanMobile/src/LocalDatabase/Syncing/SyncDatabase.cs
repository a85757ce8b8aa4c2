/*
 * Stores arbitrary objects as JSON in SyncItem rows, each keyed by a string and tagged with a
 * TimestampType so a whole group can be read or cleared at once. The generic methods serialise
 * with Newtonsoft on write and deserialise to the caller's T on read, so a key must be read with a
 * type its JSON fits. Init lazily opens the shared database file under a static semaphore.
 */
using ValtaVan.Mobile.Services.Interfaces;
using Newtonsoft.Json;
using SQLite;

namespace ValtaVan.Mobile.LocalDatabase.Syncing;

public class SyncDatabase
{
    private static readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

    private SQLiteAsyncConnection? _database;

    public SyncDatabase()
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
            var database = new SQLiteAsyncConnection(Constants.DatabasePath, Constants.Flags);

            await database.CreateTableAsync<SyncItem>();
            // The field is assigned only after the table exists, so a caller on the lock-free fast
            // path never gets a connection without its table.
            _database = database;
        }
        finally
        {
            _semaphore.Release();
        }

        return _database;
    }

    public async Task<IReadOnlyList<T>> GetItemsAsync<T>(TimestampType type)
    {
        var db = await Init();
        var items = await db.Table<SyncItem>().Where(i => i.Type == type).ToListAsync();
        return items.Select(i => JsonConvert.DeserializeObject<T>(i.Json)!).ToArray();
    }

    public async Task<T?> GetItemAsync<T>(string id)
    {
        var db = await Init();
        var item = await db.Table<SyncItem>().Where(c => c.Key == id).FirstOrDefaultAsync();
        // A missing key gives default(T): null for reference types, the zero value for value
        // types.
        if (item == null) return default;
        return JsonConvert.DeserializeObject<T>(item.Json);
    }

    public async Task<int> UpsertItemAsync<T>(string key, TimestampType type, T item)
    {
        var db = await Init();
        var existingItem = await db.Table<SyncItem>().Where(c => c.Key == key).FirstOrDefaultAsync();
        var newItem = new SyncItem
        {
            Key = key,
            Json = JsonConvert.SerializeObject(item),
            Type = type
        };

        // Update matches on the Key primary key, so it also replaces the row's Type and JSON.
        return existingItem == null
            ? await db.InsertAsync(newItem)
            : await db.UpdateAsync(newItem);
    }

    public async Task UpsertItemsAsync<T>(
        TimestampType type,
        IDictionary<string, T> newItems)
    {
        var db = await Init();
        // This Select is deferred, so each SyncItem is built as the loop reaches it.
        var syncItems = newItems.Select(p => new SyncItem
        {
            Key = p.Key,
            Json = JsonConvert.SerializeObject(p.Value),
            Type = type
        });
        // Each key gets its own lookup and write with no transaction, so a failure partway leaves
        // the earlier keys already written.
        foreach (var item in syncItems)
        {
            var existingItem = await db.Table<SyncItem>().Where(c => c.Key == item.Key).FirstOrDefaultAsync();
            if (existingItem == null)
            {
                await db.InsertAsync(item);
            }
            else
            {
                await db.UpdateAsync(item);
            }
        }
    }

    public async Task<int> DeleteItemAsync(string key)
    {
        var db = await Init();
        var item = await db.Table<SyncItem>().Where(c => c.Key == key).FirstOrDefaultAsync();
        if (item == null)
        {
            return 1;
        }

        return await db.DeleteAsync(item);
    }

    public async Task<int> DeleteAllAsync(TimestampType type)
    {
        var db = await Init();
        // Clears one type in a single statement; sqlite-net binds the enum as its integer value,
        // which is how the Type column is stored.
        return await db.ExecuteAsync("DELETE FROM SyncItem WHERE Type = ?", type);
    }
}

[Table("SyncItem")]
public class SyncItem
{
    [PrimaryKey]
    public string? Key { get; set; }

    public string? Json { get; set; }

    /// <summary>
    /// Indexed because reads and deletes filter by Type.
    /// </summary>
    [Indexed]
    public TimestampType Type { get; set; }
}
