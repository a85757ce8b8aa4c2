/*
 * Caches notifications, home and per-tag feeds, profile stats, profile info, recipes and meal
 * plans in memory. Most entries carry an expiry fifteen minutes ahead and are refetched through
 * the stream adapter, the stream service or the app service once that time passes. Feed caches
 * gather pages into one list and remember which cursors were already fetched, and each fetched
 * page drops cached profile info for its authors. Following or unfollowing drops both users' stats
 * and resets the home feed, while a new notification event empties the notification list. Dispose
 * unsubscribes from the event aggregator.
 */
using ValtaVan.Models.Feed;
using ValtaVan.Models.Profile;
using ValtaVan.UILibrary.Adapters;
using ValtaVan.UILibrary.Authentication;
using ValtaVan.UILibrary.Models;
using ValtaVan.UILibrary.Services.Interfaces;
using Microsoft.JSInterop;

namespace ValtaVan.UILibrary.Services;

public class StateService : IStateService, IDisposable
{
    private readonly IGetStreamService _streamService;
    private readonly IValtaVanService _valtaVanService;
    private readonly IEventAggregator _eventAggregator;
    /// <summary>
    /// Set once a notification page comes back shorter than the page size; after that
    /// GetNotificationsAsync only returns the cached list.
    /// </summary>
    private bool _isNotificationEnd = false;

    private List<NotificationGroup> _notifications = new List<NotificationGroup>();

    /// <summary>
    /// Keyed by recipe id alone, not by username, and paired with the UTC time at which the entry
    /// stops being used.
    /// </summary>
    private IDictionary<string, (RecipeViewItem recipe, DateTime expires)> _recipeLookup = new Dictionary<string, (RecipeViewItem recipe, DateTime expires)>();

    private IDictionary<string, (DayMealPlanViewItem plan, DateTime expires)> _planLookup = new Dictionary<string, (DayMealPlanViewItem plan, DateTime expires)>();

    /// <summary>
    /// Expires starts at DateTime.MinValue, so the first read always finds the cache stale and
    /// resets it.
    /// </summary>
    private FeedCache _homeFeedCache = new FeedCache
    {
        PagIds = new HashSet<string>(),
        Expires = DateTime.MinValue
    };

    private IDictionary<string, FeedCache> _tagFeedItems = new Dictionary<string, FeedCache>();

    private IDictionary<string, (ProfileStats stats, DateTime expires)> _profileStats = new Dictionary<string, (ProfileStats stats, DateTime expires)>();

    private IDictionary<string, (ProfileResponse profile, DateTime expires)> _profileItems = new Dictionary<string, (ProfileResponse profile, DateTime expires)>();

    public StateService(IGetStreamService getStreamService, IValtaVanService valtaVanService, IEventAggregator eventAggregator)
    {
        _eventAggregator = eventAggregator;
        // Any incoming notification empties the cached list and clears the end flag, so the next
        // GetNotificationsAsync reloads the first page.
        _eventAggregator.Subscribe<NotificationItem>(OnNewNotification);

        _streamService = getStreamService;
        _valtaVanService = valtaVanService;
    }

    private void OnNewNotification(NotificationItem notification)
    {
        _notifications = new List<NotificationGroup>();
        _isNotificationEnd = false;
    }

    public void ClearCaches()
    {
        _notifications = new List<NotificationGroup>();
        _isNotificationEnd = false;
        _recipeLookup = new Dictionary<string, (RecipeViewItem recipe, DateTime expires)>();
        _planLookup = new Dictionary<string, (DayMealPlanViewItem plan, DateTime expires)>();

        _homeFeedCache = new FeedCache {
            PagIds = new HashSet<string>(),
            Expires = DateTime.MinValue
        };
        _tagFeedItems = new Dictionary<string, FeedCache>();
        _profileStats = new Dictionary<string, (ProfileStats stats, DateTime expires)>();
        _profileItems = new Dictionary<string, (ProfileResponse profile, DateTime expires)>();
    }

    public void ClearNotificationCache()
    {
        _notifications = new List<NotificationGroup>();
        _isNotificationEnd = false;
    }

    public void RemoveTagFeedCache()
    {
        _tagFeedItems = new Dictionary<string, FeedCache>();
    }

    /// <summary>
    /// The unseen set holds ids only from the page fetched in this call and is empty when nothing
    /// was fetched. For example, with limit 20, a first page of 12 items sets the end flag, and
    /// every later call returns those 12 without fetching.
    /// </summary>
    public async Task<(NotificationGroup[] notifications, HashSet<string> unseenIds, bool isEnd)> GetNotificationsAsync(IJSRuntime jsRuntime, string myUsername, bool getMore)
    {
        int limit = 20;
        if (_isNotificationEnd)
        {
            return (_notifications.ToArray(), new HashSet<string>(), _isNotificationEnd);
        }
        else if (_notifications.Count == 0)
        {
            // If this page is empty, the list stays empty but the end flag is still set, so later
            // calls return early instead of refetching.
            var response = await GetStreamAdapter.GetNotificationFeed(jsRuntime, myUsername, limit, "", true);
            if (response.Length < limit)
            {
                _isNotificationEnd = true;
            }

            _notifications = response.ToList();
            return (response.ToArray(), response.Where(n => !n.Is_seen).Select(n => n.Id).ToHashSet(), _isNotificationEnd);
        }

        if (!getMore)
        {
            return (_notifications.ToArray(), new HashSet<string>(), _isNotificationEnd);
        }

        // The id of the last cached notification is the cursor for the next page; the list is
        // non-empty here because the empty case returned above.
        var moreResults = await GetStreamAdapter.GetNotificationFeed(jsRuntime, myUsername, limit, _notifications.Last().Id);
        if (moreResults.Length < limit)
        {
            _isNotificationEnd = true;
        }

        _notifications.AddRange(moreResults);
        return (_notifications.ToArray(), moreResults.Where(n => !n.Is_seen).Select(n => n.Id).ToHashSet(), _isNotificationEnd);
    }

    public async Task<(IReadOnlyList<FeedItem> items, bool isEnd)> GetHomeFeedItemsAsync(IJSRuntime jsRuntime, string username, int count, string lastId = "")
    {
        return await GetCacheFeedItems(_homeFeedCache, count, lastId,
            () => GetStreamAdapter.GetActivitiesFromHomeFeed(jsRuntime, username, count, lastId));
    }

    public async Task<(IReadOnlyList<FeedItem> items, bool isEnd)> GetTagFeedItemsAsync(IJSRuntime jsRuntime, string tag, int count, string lastId = "")
    {
        if (!_tagFeedItems.ContainsKey(tag))
        {
            var feedCache = new FeedCache
            {
                PagIds = new HashSet<string>(),
                Expires = DateTime.MinValue
            };

            _tagFeedItems[tag] = feedCache;
        }

        // The lambda captures tag, count and lastId, and GetCacheFeedItems calls it only when that
        // cursor is not already cached.
        return await GetCacheFeedItems(_tagFeedItems[tag], count, lastId, () => GetStreamAdapter.GetActivitiesFromTagFeed(jsRuntime, tag, count, lastId));
    }

    public async Task<ProfileStats> GetProfileStatsAsync(IJSRuntime jsRuntime, ValtaVanUser authInfo, string? theirUsername = null)
    {
        // Another user's stats are keyed by their username; the signed-in user's own stats are
        // keyed by authInfo.Username.
        if (_profileStats.TryGetValue(theirUsername ?? authInfo.Username, out var cache))
        {
            if (DateTime.UtcNow < cache.expires)
            {
                return cache.stats;
            }
        }

        if (theirUsername != null)
        {
            // Both requests start before either is awaited, so they run at the same time; awaiting
            // followStatsTask twice reads the same finished result.
            var isFollowingTask = GetStreamAdapter.IsFollowing(jsRuntime, authInfo.Username, theirUsername);
            var followStatsTask = _streamService.GetFollowStatsAsync(theirUsername);
            var returnResults = new ProfileStats
            {
                FollowerCount = (await followStatsTask).FolowersCount,
                FollowingCount = (await followStatsTask).FollowingCount,
                IsFollowing = await isFollowingTask
            };

            _profileStats[theirUsername] = (returnResults, DateTime.UtcNow.AddMinutes(15));

            return returnResults;
        }
        else
        {
            var myFollowStatsTask = _streamService.GetFollowStatsAsync(authInfo.Username);
            var returnResults = new ProfileStats
            {
                FollowerCount = (await myFollowStatsTask).FolowersCount,
                FollowingCount = (await myFollowStatsTask).FollowingCount,
                IsFollowing = true,
            };

            _profileStats[authInfo.Username] = (returnResults, DateTime.UtcNow.AddMinutes(15));

            return returnResults;
        }
    }

    public bool ProfileRecipeIsCached(string id)
    {
        // An expired entry counts as a miss but stays in the dictionary until
        // GetProfileRecipeAsync overwrites it.
        if (_recipeLookup.TryGetValue(id, out var results))
        {
            if (DateTime.UtcNow < results.expires)
            {
                return true;
            }
        }

        return false;
    }

    public async Task<RecipeViewItem> GetProfileRecipeAsync(string username, string id)
    {
        if (_recipeLookup.TryGetValue(id, out var results))
        {
            if (DateTime.UtcNow < results.expires)
            {
                return results.recipe;
            }
        }

        var newResults = await _valtaVanService.GetProfileRecipeAsync(username, id);
        _recipeLookup[id] = (newResults, DateTime.UtcNow.AddMinutes(15));
        return newResults;
    }

    public bool ProfilePlanIsCached(string id)
    {
        if (_planLookup.TryGetValue(id, out var results))
        {
            if (DateTime.UtcNow < results.expires)
            {
                return true;
            }
        }

        return false;
    }

    public async Task<DayMealPlanViewItem> GetProfilePlanAsync(string username, string id)
    {
        if (_planLookup.TryGetValue(id, out var results))
        {
            if (DateTime.UtcNow < results.expires)
            {
                return results.plan;
            }
        }

        var newResults = await _valtaVanService.GetProfilePlanAsync(username, id);
        _planLookup[id] = (newResults, DateTime.UtcNow.AddMinutes(15));
        return newResults;
    }

    public async Task<ProfileResponse> GetProfileItemsAsync(string theirUsername)
    {
        if (_profileItems.TryGetValue(theirUsername, out var cache))
        {
            if (DateTime.UtcNow < cache.expires)
            {
                return cache.profile;
            }
        }

        var profileItems = await _valtaVanService.GetProfileInfoAsync(theirUsername);

        _profileItems[theirUsername] = (profileItems, DateTime.UtcNow.AddMinutes(15));

        return profileItems;
    }

    public async Task FollowUserAsync(string myUsername, string theirUsername)
    {
        await _streamService.FollowUserAsync(theirUsername);
        
        // A follow changes their follower count and my following count, so both stats entries are
        // removed to force a reload.
        if (_profileStats.ContainsKey(theirUsername))
        {
            _profileStats.Remove(theirUsername);
        }

        if (_profileStats.ContainsKey(myUsername))
        {
            _profileStats.Remove(myUsername);
        }

        // The home feed cache is reset too, so its next read starts again from the first page.
        RemoveHomeFeedCache();
    }

    public void RemoveProfileStatsCache()
    {
        _profileStats = new Dictionary<string, (ProfileStats stats, DateTime expires)>();
    }

    public void RemoveHomeFeedCache()
    {
        _homeFeedCache.PagIds = new HashSet<string>();
        // The reset does not mark the cache expired; it leaves an empty fifteen-minute window, so
        // the next read misses on any cursor and fetches.
        _homeFeedCache.Expires = DateTime.UtcNow.AddMinutes(15d);
        _homeFeedCache.Items = null;
        _homeFeedCache.IsFeedEnd = false;
    }

    public async Task UnfollowUserAsync(string myUsername, string theirUsername)
    {
        await _streamService.UnfollowUserAsync(theirUsername);

        if (_profileStats.ContainsKey(theirUsername))
        {
            _profileStats.Remove(theirUsername);
        }

        if (_profileStats.ContainsKey(myUsername))
        {
            _profileStats.Remove(myUsername);
        }

        RemoveHomeFeedCache();
    }

    /// <summary>
    /// Serves one feed cache and returns the whole gathered list, not just the requested page,
    /// together with the end flag. getFeedResults is called only on a cache miss.
    /// </summary>
    private async Task<(IReadOnlyList<FeedItem> items, bool isEnd)> GetCacheFeedItems(FeedCache feedCache, int count, string lastId, Func<Task<FeedItem[]>> getFeedResults)
    {
        // Once expired, the cache drops its pages and cursors and starts a new fifteen-minute
        // window before the lookup below.
        if (DateTime.UtcNow > feedCache.Expires)
        {
            feedCache.PagIds = new HashSet<string>();
            feedCache.Expires = DateTime.UtcNow.AddMinutes(15d);
            feedCache.Items = null;
            feedCache.IsFeedEnd = false;
        }

        // A cursor that was already fetched returns the cached list with no request. For example,
        // with count 10, a first call with lastId "" fetches 10 items and records "". Repeating ""
        // returns those 10, while passing the tenth item's id fetches and appends the next page.
        if (feedCache.PagIds.Contains(lastId))
        {
            return (feedCache.Items!, feedCache.IsFeedEnd);
        }

        if (feedCache.Items == null)
        {
            feedCache.Items = new List<FeedItem>();
        }

        var newItems = (await getFeedResults()).ToList();
        feedCache.Items.AddRange(newItems);
        feedCache.PagIds.Add(lastId);
        // A short page marks the end; for example, asking for 10 and receiving 7 sets IsFeedEnd.
        feedCache.IsFeedEnd = newItems.Count < count;
        // Cached profile info for every author in the new page is removed, so their profiles are
        // fetched again on the next request.
        var authorNames = newItems.Select(i => i.Author).Distinct();
        foreach (var name in authorNames)
        {
            if (_profileItems.ContainsKey(name))
            {
                _profileItems.Remove(name);
            }
        }

        return (feedCache.Items, feedCache.IsFeedEnd);
    }

    public void Dispose()
    {
        // Must be called to detach OnNewNotification from the aggregator; otherwise the aggregator
        // keeps a reference to this instance.
        _eventAggregator.Unsubscribe<NotificationItem>(OnNewNotification);
    }
}
