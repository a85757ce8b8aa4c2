/*
 * Serves food log data to the UI for the current user or for a user who shared a log. Selection
 * state, permissions and loaded day plans are kept in the day selection service as an in-memory
 * cache. Reads try that cache first, then the ValtaVan service. Saves update the cache and the
 * local logs database, stamp the Logs timestamp, queue the serialized plan and start a loop that
 * sends queued plans through CreateLogPlan, with a static flag under a static lock keeping one
 * loop running.
 */
using ValtaVan.Mobile.LocalDatabase.PendingSync;
using ValtaVan.Mobile.Services.Interfaces;
using ValtaVan.Models.Extensions;
using ValtaVan.Models.Permissions;
using ValtaVan.UILibrary.Models;
using ValtaVan.UILibrary.Services.Interfaces;
using Newtonsoft.Json;

namespace ValtaVan.Mobile.Services
{
    public class MobileFoodLoggerService : IFoodLoggerService
    {
        private readonly IDaySelectionService _daySelectionService;
        private readonly IValtaVanService _valtaVanService;
        private readonly LocalDatabase.FoodLogs.LogsDatabase _localDatabase;
        private readonly PendingSyncDatabase _pendingSyncDatabase;
        private readonly ILocalTimestampService _localTimestampService;
        public MobileFoodLoggerService(IDaySelectionService daySelectionService, IValtaVanService valtaVanService, LocalDatabase.FoodLogs.LogsDatabase localDatabase, PendingSyncDatabase pendingSyncDatabase, ILocalTimestampService localTimestampService)
        {
            _daySelectionService = daySelectionService;
            _valtaVanService = valtaVanService;
            _pendingSyncDatabase = pendingSyncDatabase;
            _localDatabase = localDatabase;
            _localTimestampService = localTimestampService;
        }

        /// <summary>
        /// Permissions are fetched once and then reused from the day selection service until a
        /// grant or remove method below replaces them.
        /// </summary>
        public async Task<LogPermissions> GetUserPermissions()
        {
            if (_daySelectionService.LogPermissions == null)
            {
                var logPermissions = await _valtaVanService.GetLogUserPermissionsAsync();
                _daySelectionService.LogPermissions = logPermissions;
                return logPermissions;
            }
            return _daySelectionService.LogPermissions;
        }

        /// <summary>
        /// Each permission change returns the server's updated permissions, which overwrite the
        /// cached copy so later GetUserPermissions calls skip the request.
        /// </summary>
        public async Task<LogPermissions> GrantUserPermission(string username)
        {
            var logPermissions = await _valtaVanService.ShareLogUserPermissionsAsync(username);
            _daySelectionService.LogPermissions = logPermissions;
            return logPermissions;
        }

        public async Task<LogPermissions> RemoveGrantedUserPermission(string username)
        {
            var logPermissions = await _valtaVanService.RemoveGrantedLogPermissionsAsync(username);
            _daySelectionService.LogPermissions = logPermissions;
            return logPermissions;
        }

        public async Task<LogPermissions> RemoveMyUserPermission(string username)
        {
            var logPermissions = await _valtaVanService.RemoveMyLogPermissionsAsync(username);
            _daySelectionService.LogPermissions = logPermissions;
            return logPermissions;
        }

        public DateTime GetDaySelected()
        {
            return _daySelectionService.DaySelected;
        }
        public void SetDay(DateTime day)
        {
            _daySelectionService.DaySelected = day;
        }
        public string GetUsername()
        {
            return _daySelectionService.UsernameSelected;
        }

        public string GetFullName()
        {
            return _daySelectionService.FullNameSelected;
        }

        public void SetUsername(string username)
        {
            _daySelectionService.UsernameSelected = username;
        }

        public void SetFullName(string fullName)
        {
            _daySelectionService.FullNameSelected = fullName;
        }

        public async Task<DayMealPlanViewItem> GetDayLogInfo(DateTime day, string? usernameOfDifferentUser = null)
        {
            // An own plan uses the day key alone. Another user's read-only plan uses the day key
            // plus "-" and the username, for example "<key>-someuser", so both can be cached side
            // by side.
            var planId = usernameOfDifferentUser == null
                ? day.CreateKey()
                : day.CreateKey() + "-" + usernameOfDifferentUser;
            if (_daySelectionService.ContainsPlan(planId))
            {
                // SetPlan below also stores null results. The ?? covers a key that ContainsPlan
                // reports but whose stored plan is null, returning an empty default plan without a
                // new request.
                var planFromMemory = _daySelectionService.GetPlan(planId) ?? new DayMealPlanViewItem()
                {
                    Id = planId,
                    Name = day.ToString("ddd, MMM d").Replace(".", ""),
                    Meals = new List<MealViewItem>()
                    {
                        new MealViewItem()
                        {
                            Name = "Breakfast"
                        },
                         new MealViewItem()
                         {
                            Name = "Lunch"
                         },
                        new MealViewItem()
                         {
                            Name = "Dinner"
                        },
                         new MealViewItem()
                         {
                            Name = "Snack"
                         }
                    }
                };
                return planFromMemory;
            }
            var plan = usernameOfDifferentUser == null
                ? await _valtaVanService.GetLogPlanAsync(day)
                : await _valtaVanService.GetReadOnlyLogPlanAsync(day, usernameOfDifferentUser);

            _daySelectionService.SetPlan(planId, plan);

            if (plan != null)
                return plan;


            // When the server has no plan, a fresh plan with four empty meals is returned. Only
            // the null result was cached, not this default.
            return new DayMealPlanViewItem()
            {
                Id = planId,
                Name = day.ToString("ddd, MMM d").Replace(".", ""),
                Meals = new List<MealViewItem>()
                    {
                        new MealViewItem()
                        {
                            Name = "Breakfast"
                        },
                         new MealViewItem()
                         {
                            Name = "Lunch"
                         },
                        new MealViewItem()
                         {
                            Name = "Dinner"
                        },
                         new MealViewItem()
                         {
                            Name = "Snack"
                         }
                    }
            };
        }

        public async Task SaveDayLogInfo(DateTime day, DayMealPlanViewItem dayLogInfo)
        {
            // The key has no username, matching GetDayLogInfo's key for the user's own plan. A
            // later read of this day therefore returns the saved object without a server call.
            var key = day.CreateKey();
            _daySelectionService.SetPlan(key, dayLogInfo);

            await _localDatabase.UpsertItemAsync(dayLogInfo);

            // One Unix timestamp serves both the Logs timestamp and the pending item, tying this
            // queue entry to the recorded local change.
            var newLocalTimestamp = DateTime.UtcNow.ToUnixTimestamp();
            await _localTimestampService.SetTimestampAsync(TimestampType.Logs, newLocalTimestamp);

            var pendingSyncItem = new PendingSyncItem
            {
                Timestamp = newLocalTimestamp,
                Value = JsonConvert.SerializeObject(dayLogInfo)
            };
            await _pendingSyncDatabase.UpsertItemAsync(pendingSyncItem);

            // The entry is stored before the loop starts, so a running loop or the next start can
            // pick it up.
            await StartDatabaseSyncAsync();
        }

        static bool _isSyncRunning = false;
        private static readonly object _syncLock = new object();
        public async Task StartDatabaseSyncAsync()
        {

            lock (_syncLock)
            {
                if (_isSyncRunning)
                {
                    return;
                }
                _isSyncRunning = true;
            }
            try
            {
                while (true)
                {
                    var syncItem = await _pendingSyncDatabase.CleanAndGetNextSyncItemAsync();
                    if (syncItem == null)
                    {
                        return;
                    }
                    // The first pair element is passed to CreateLogPlan and is also the key for
                    // deleting the pending row. Deletion happens only after the call returns, so a
                    // failed send stays queued.
                    await _valtaVanService.CreateLogPlan(syncItem.Value.Item1, syncItem.Value.Item2);
                    await _pendingSyncDatabase.DeleteItemAsync(syncItem.Value.Item1);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error during sync: {ex.Message}");
            }
            finally
            {
                lock (_syncLock)
                {
                    _isSyncRunning = false;
                }
            }
        }
    }
}
