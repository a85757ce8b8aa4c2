/*
 * Stores food logs as LogItem rows in the shared app SQLite file and converts them to and from the
 * UI models. Every public method first awaits Init, which opens the connection once and creates
 * the table. Reads turn MealsJson back into MealDetailItem lists, and writes look the row up by
 * key and then insert or update it.
 */
using ValtaVan.Models.Plan;
using ValtaVan.UILibrary.Extensions;
using ValtaVan.UILibrary.Models;
using Newtonsoft.Json;
using SQLite;

namespace ValtaVan.Mobile.LocalDatabase.FoodLogs;

public class LogsDatabase
{
    /// <summary>
    /// Static, so one lock is shared by all LogsDatabase instances, while each instance keeps its
    /// own connection in _database.
    /// </summary>
    private static readonly SemaphoreSlim _semaphore = new(1, 1);
    private SQLiteAsyncConnection _database;

    public LogsDatabase()
    {
    }

    private async Task<SQLiteAsyncConnection> Init()
    {
        // Fast path that skips the lock once the connection exists.
        if (_database != null)
        {
            return _database;
        }

        await _semaphore.WaitAsync();

        try
        {
            // Checked again under the lock because another caller may have finished Init while
            // this one was waiting.
            if (_database != null)
            {
                return _database;
            }

            _database = new SQLiteAsyncConnection(Constants.DatabasePath,
                SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache);
            // Creates the LogItem table if it is missing; this runs once per instance, before any
            // query.
            await _database.CreateTableAsync<LogItem>();
        }
        finally
        {
            _semaphore.Release();
        }

        return _database;
    }

    public async Task<PlanDetailItem> GetItemAsync(string key)
    {
        var database = await Init();

        var log = await database.Table<LogItem>().Where(c => c.Key == key).FirstOrDefaultAsync();
        if (log == null)
        {
            return null;
        }

        // MealsJson written by either upsert method is read back here as a list of MealDetailItem.
        var deserializedMeals = JsonConvert.DeserializeObject<IReadOnlyList<MealDetailItem>>(log.MealsJson);

        return new PlanDetailItem
        {
            IsFavorited = log.IsFavorited,
            Author = log.Author,
            EditedBy = log.EditedBy,
            Id = log.Key,
            Name = log.Name,
            PublishDate = log.PublishDate,
            Meals = deserializedMeals
        };
    }

    public async Task<int> UpsertItemAsync(DayMealPlanViewItem logItem)
    {
        var database = await Init();
        var dbLog = await database.Table<LogItem>().Where(c => c.Key == logItem.Id).FirstOrDefaultAsync();
        // Meals go through ToDatabaseModel before serialization, whereas UpsertItemsAsync
        // serializes PlanDetailItem.Meals as they are.
        var newItem = new LogItem
        {
            Key = logItem.Id,
            IsFavorited = logItem.IsFavorited,
            Author = logItem.Author,
            EditedBy = logItem.EditedBy,
            Name = logItem.Name,
            PublishDate = logItem.PublishDate,
            MealsJson = JsonConvert.SerializeObject(logItem.Meals.Select(m => m.ToDatabaseModel()))
        };

        // Returns the number of rows that the insert or update affected.
        return dbLog == null
            ? await database.InsertAsync(newItem)
            : await database.UpdateAsync(newItem);
    }

    public async Task UpsertItemsAsync(IReadOnlyList<PlanDetailItem> newItems)
    {
        var database = await Init();
        // Select is lazy, so each LogItem is built only when the loop below reaches it.
        var localLogItems = newItems.Select(l =>
            new LogItem
            {
                IsFavorited = l.IsFavorited,
                Author = l.Author,
                EditedBy = l.EditedBy,
                Key = l.Id,
                Name = l.Name,
                PublishDate = l.PublishDate,
                MealsJson = JsonConvert.SerializeObject(l.Meals)
            });

        foreach (var logItem in localLogItems)
        {
            // One lookup and one write per item, each awaited in turn; duplicate Ids in the input
            // end up as a single row holding the last item's values.
            var existingItem = await database.Table<LogItem>()
                .Where(c => c.Key == logItem.Key).FirstOrDefaultAsync();

            if (existingItem == null)
            {
                await database.InsertAsync(logItem);
            }
            else
            {
                await database.UpdateAsync(logItem);
            }
        }
    }

    public async Task<int> DeleteItemAsync(string key)
    {
        var database = await Init();

        var log = await database.Table<LogItem>().Where(c => c.Key == key).FirstOrDefaultAsync();
        if (log == null)
        {
            return 1; // if not in database, just report success (without deleting)
        }

        return await database.DeleteAsync(log);
    }

    public async Task<int> DeleteAllAsync()
    {
        var database = await Init();
        // Removes every LogItem row and returns how many were deleted.
        return await database.DeleteAllAsync<LogItem>();
    }
}
