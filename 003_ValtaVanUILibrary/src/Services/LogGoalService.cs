/*
 * Puts a per-username cache of log goals in front of IValtaVanService. GetLogGoals returns the
 * cached entry when present. Otherwise it fetches either another user's read-only goals or the
 * caller's own, and stores the result under the username. SetLogGoals evicts that username's entry
 * before saving, so the next read fetches fresh data.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ValtaVan.Models.Logging;
using ValtaVan.UILibrary.Services.Interfaces;

namespace ValtaVan.UILibrary.Services
{
    public class LogGoalService : ILogGoalService
    {
        private readonly IValtaVanService _valtaVanService;
        private IDictionary<string, LogGoals> _logGoalLookup = new Dictionary<string, LogGoals>();

        public LogGoalService(IValtaVanService valtaVanService)
        {
            _valtaVanService = valtaVanService;
        }

        public async Task<LogGoals> GetLogGoals(string username, bool fromOtherUser = false)
        {
            if (_logGoalLookup.TryGetValue(username, out var logGoals))
            {
                return logGoals;
            }

            // The cache key is the username alone, so the first fetch for a name fills the entry
            // that both kinds of read will use afterward.
            var goals = fromOtherUser ? await _valtaVanService.GetReadOnlyLogGoalsAsync(username) : await _valtaVanService.GetLogGoalsAsync();
            _logGoalLookup[username] = goals;
            return goals;
        }

        public async Task SetLogGoals(string username, LogGoals logGoals)
        {
            // The entry is removed before the save is awaited, so it stays evicted even if the
            // save throws.
            if(_logGoalLookup.ContainsKey(username))
            {
                _logGoalLookup.Remove(username);
            }
            await _valtaVanService.SetLogGoalsAsync(logGoals);
        }

        public void DeleteLogGoalsCache()
        {
            _logGoalLookup = new Dictionary<string, LogGoals>();
        }
    }
}
