/*
 * Gets and sets LogGoals per username; fromOtherUser defaults to false, and DeleteLogGoalsCache is
 * synchronous.
 */
using ValtaVan.Models.Logging;

namespace ValtaVan.UILibrary.Services.Interfaces;

public interface ILogGoalService
{
    Task<LogGoals> GetLogGoals(string username, bool fromOtherUser = false);
    Task SetLogGoals(string username, LogGoals logGoals);
    void DeleteLogGoalsCache();
}
