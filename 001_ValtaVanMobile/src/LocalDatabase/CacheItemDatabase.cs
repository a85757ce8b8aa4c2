/*
 * Stores string values under string keys in one SQLite table inside the app's shared database
 * file. Every public method first awaits Init, which opens the connection and creates the table
 * once, guarded by a static semaphore and a check made both before and after taking it. Reads
 * return rows as stored, upsert replaces by primary key, and delete looks the row up first.
 * DeleteAllAsync empties the table but puts back the "hasleftreview" row if one existed.
 */
using SQLite;
using ValtaVan.UILibrary.Services.Interfaces;

namespace ValtaVan.Mobile.LocalDatabase;

[Table("CacheItem")]
public class CacheItem
{
    [PrimaryKey]
    public string? Key { get; set; }

    public string? Value { get; set; }

    public DateTime TTL { get; set; }
}

public class CacheItemDatabase : ICacheItemDatabase
{
    /// <summary>
    /// Static, so the one lock is shared by every instance of this class.
    /// </summary>
    private static readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

    private SQLiteAsyncConnection? _database;

    public CacheItemDatabase()
    {
    }

    private async Task<SQLiteAsyncConnection> Init()
    {
        // Fast path once initialised, with no lock taken.
        if (_database is not null)
        {
            return _database;
        }

        await _semaphore.WaitAsync();
        try
        {
            // Checked again because another caller may have finished Init while this one waited on
            // the semaphore.
            if (_database is not null)
            {
                return _database;
            }
            _database = new SQLiteAsyncConnection(Constants.DatabasePath, Constants.Flags);

            await _database.CreateTableAsync<CacheItem>();
        }
        finally
        {
            _semaphore.Release();
        }
            
        return _database;
    }

    public async Task<List<CacheItem>> GetItemsAsync()
    {
        var db = await Init();
        return await db.Table<CacheItem>().ToListAsync();
    }

    public async Task<CacheItem?> GetItemAsync(string key)
    {
        var db = await Init();
        return await db.Table<CacheItem>().Where(c => c.Key == key).FirstOrDefaultAsync();
    }

    public async Task<int> UpsertItemAsync(CacheItem newCache)
    {
        var db = await Init();
        // One statement, so two saves of the same key at once cannot both insert it.
        return await db.InsertOrReplaceAsync(newCache);
    }

    public async Task<int> DeleteItemAsync(string key)
    {
        var db = await Init();
        var existingItem = await GetItemAsync(key);
        if (existingItem == null)
        {
            // A missing key returns 1, the same count a real single-row delete gives.
            return 1;
        }
        return await db.DeleteAsync(existingItem);
    }

    public async Task DeleteAllAsync()
    {
        var db = await Init();
        // Read before the wipe and reinserted after, so this one key survives a full clear.
        var hasReviewed = await GetItemAsync("hasleftreview");
        await db.DeleteAllAsync<CacheItem>();
        if (hasReviewed != null)
        {
            await db.InsertAsync(hasReviewed);
        }
    }
}
