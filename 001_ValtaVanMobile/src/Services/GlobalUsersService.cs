/*
 * Keeps a local copy of the user list and answers username lookups and prefix searches from it.
 * The copy is refreshed from the user management service at most about once a day. A cache item
 * keyed "UserRefreshDate" holds the expiry time. Each lookup first calls
 * MakeSureUsersUpToDateAsync, which replaces the whole local table when that expiry is missing or
 * past.
 */
using ValtaVan.Mobile.LocalDatabase.Users;
using ValtaVan.Models.User;
using ValtaVan.UILibrary.Services.Interfaces;

namespace ValtaVan.Mobile.Services
{
    public class GlobalUsersService : IGlobalUsersService
    {
        private readonly UsersDatabase _usersDatabase;
        private readonly LocalDatabase.CacheItemDatabase _cacheItemDatabase;
        private readonly IUserManagementService _userManagementService;
        public GlobalUsersService(UsersDatabase usersDatabase, LocalDatabase.CacheItemDatabase cacheItemDatabase, IUserManagementService userManagementService)
        {
            _usersDatabase = usersDatabase;
            _cacheItemDatabase = cacheItemDatabase;
            _userManagementService = userManagementService;
        }

        public async Task<UserResult> GetUserAsync(string username)
        {
            await MakeSureUsersUpToDateAsync();
            return await _usersDatabase.GetItemAsync(username);
        }

        public async Task<IReadOnlyList<UserResult>> GetUsersStartWithAsync(string str)
        {
            await MakeSureUsersUpToDateAsync();
            return await _usersDatabase.GetItemsStartWithAsync(str);
        }

        public async Task MakeSureUsersUpToDateAsync()
        {
            var cachedResponse = await _cacheItemDatabase.GetItemAsync("UserRefreshDate");
            if (IsOutdated(cachedResponse?.TTL))
            {
                var usersFromCloud = await _userManagementService.GetUsersAsync();
                await _usersDatabase.DeleteAllAsync();
                await _usersDatabase.UpsertItemsAsync(usersFromCloud);
                await _cacheItemDatabase.UpsertItemAsync(new LocalDatabase.CacheItem() { Key = "UserRefreshDate", TTL = DateTime.UtcNow.AddDays(1) });
            }
        }

        /// <summary>
        /// A refresh at 09:00 UTC sets TTL to 09:00 the next day, so lookups until then skip the
        /// download.
        /// </summary>
        private bool IsOutdated(DateTime? ttl)
        {
            if (!ttl.HasValue)
                return true;
            if (ttl == DateTime.MinValue)
                return true;
            return DateTime.UtcNow > ttl;

        }
    }
}
