/*
 * Only Initialize returns a TimestampAndVersion, and the seven other methods each take one as
 * remoteTimestamps. They cover logs, log goals, foods, templates, recipes, food history and
 * groceries.
 */
using ValtaVan.Models.Hash;

namespace ValtaVan.UILibrary.Services.Interfaces;

public interface IDataSyncService
{
    Task<TimestampAndVersion> Initialize();
    Task InitializeLogs(TimestampAndVersion remoteTimestamps);
    Task InitializeLogGoals(TimestampAndVersion remoteTimestamps);
    Task InitializeFoods(TimestampAndVersion remoteTimestamps);
    Task InitializeTemplates(TimestampAndVersion remoteTimestamps);
    Task InitializeRecipes(TimestampAndVersion remoteTimestamps);
    Task InitializeFoodHistory(TimestampAndVersion remoteTimestamps);
    Task InitializeGroceries(TimestampAndVersion remoteTimestamps);
}
