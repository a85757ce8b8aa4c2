/*
 * Caches a user directory of usernames and full names locally for lookup and prefix search. Each
 * method opens the shared database through Init, and rows are mapped to and from UserResult, so
 * callers never see UserItem. Bulk writes replace rows by username, and DeleteAllAsync empties the
 * table.
 */
using ValtaVan.Models.User;
using SQLite;

namespace ValtaVan.Mobile.LocalDatabase.Users;

[Table("UserItem")]
public class UserItem
{
    [PrimaryKey]
    public string? Username { get; set; }

    public string? FullName { get; set; }
}

public class UsersDatabase
{
    private static readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

    private SQLiteAsyncConnection? _database;

    public UsersDatabase()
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

            await _database.CreateTableAsync<UserItem>();
        }
        finally
        {
            _semaphore.Release();
        }

        return _database;
    }

    public async Task<IReadOnlyList<UserResult>> GetItemsAsync()
    {
        var db = await Init();
        var items = await db.Table<UserItem>().ToListAsync();
        return items.Select(i => new UserResult
        {
            FullName = i.FullName,
            Username = i.Username
        }).ToArray();
    }

    public async Task<IReadOnlyList<UserResult>> GetItemsStartWithAsync(string str)
    {
        var db = await Init();
        // Example: "Ann" becomes "ann%", which matches username "annika" or full name "Anne
        // Smith", because both columns are lowercased in SQL too.
        var lowerStr = str.ToLower() + "%";
        // With LIMIT 20 and no ORDER BY, SQLite decides which 20 matches come back.
        var sql = @"
                SELECT * FROM UserItem 
                WHERE LOWER(Username) LIKE ? 
                   OR LOWER(FullName) LIKE ?
                LIMIT 20";
        
        var items = await db.QueryAsync<UserItem>(sql, lowerStr, lowerStr);
        return items.Select(i => new UserResult
        {
            FullName = i.FullName,
            Username = i.Username
        }).ToArray();
    }

    public async Task<bool> HasDataAsync()
    {
        var db = await Init();
        // Fetches at most one row just to test whether the table is empty.
        return await db.Table<UserItem>().FirstOrDefaultAsync() != null;
    }

    public async Task<UserResult?> GetItemAsync(string? username)
    {
        var db = await Init();
        var item = await db.Table<UserItem>().Where(c => c.Username == username).FirstOrDefaultAsync();
        if (item == null) return null;
        return new UserResult
        {
            FullName = item.FullName,
            Username = item.Username
        };
    }

    public async Task UpsertItemsAsync(IReadOnlyList<UserResult> users)
    {
        var db = await Init();
        foreach (var user in users)
        {
            var item = new UserItem
            {
                Username = user.Username,
                FullName = user.FullName
            };

            // Replaces by the Username primary key, so an existing user's full name is
            // overwritten. If the list holds the same username twice, the last entry wins.
            await db.InsertOrReplaceAsync(item);
        }
    }

    public async Task<int> DeleteAllAsync()
    {
        var db = await Init();
        return await db.DeleteAllAsync<UserItem>();
    }
}
