/*
 * Contract for saving one long timestamp per TimestampType category, plus a stored date used to
 * filter logs.
 */
namespace ValtaVan.Mobile.Services.Interfaces;

public interface ILocalTimestampService
{
    Task<long> GetTimestampAsync(TimestampType type);
    Task SetTimestampAsync(TimestampType type, long timestamp);
    Task<DateTime> GetLogDateFilterAsync();
    Task SetLogDateFilterAsync(DateTime dateFilter);
}

public enum TimestampType
{
    None,
    Logs,
    LogGoals,
    Foods,
    Recipes,
    Templates,
    Groceries,
    FoodHistory
}
