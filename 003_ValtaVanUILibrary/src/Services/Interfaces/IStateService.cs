/*
 * Feed, notification and profile-stats reads take an IJSRuntime and return results. Both feed
 * reads page with a count and a lastId that defaults to empty, and pair their items with isEnd.
 * Profile recipes and plans have synchronous is-cached checks beside their async gets, and every
 * clear and remove call is synchronous.
 */
using Microsoft.JSInterop;
using ValtaVan.Models.Feed;
using ValtaVan.Models.Profile;
using ValtaVan.UILibrary.Authentication;
using ValtaVan.UILibrary.Models;

namespace ValtaVan.UILibrary.Services.Interfaces;

public interface IStateService
{
    void ClearCaches();
    void ClearNotificationCache();
    void RemoveTagFeedCache();
    /// <summary>
    /// Returns notification groups with a set of unseen ids and isEnd; getMore is its only paging
    /// input, with no count or lastId.
    /// </summary>
    Task<(NotificationGroup[] notifications, HashSet<string> unseenIds, bool isEnd)> GetNotificationsAsync(IJSRuntime jsRuntime, string myUsername, bool getMore);
    Task<(IReadOnlyList<FeedItem> items, bool isEnd)> GetHomeFeedItemsAsync(IJSRuntime jsRuntime, string username, int count, string lastId = "");
    Task<(IReadOnlyList<FeedItem> items, bool isEnd)> GetTagFeedItemsAsync(IJSRuntime jsRuntime, string tag, int count, string lastId = "");
    Task<ProfileStats> GetProfileStatsAsync(IJSRuntime jsRuntime, ValtaVanUser authInfo, string theirUsername = null);
    bool ProfileRecipeIsCached(string id);
    Task<RecipeViewItem> GetProfileRecipeAsync(string username, string id);
    bool ProfilePlanIsCached(string id);
    Task<DayMealPlanViewItem> GetProfilePlanAsync(string username, string id);
    Task<ProfileResponse> GetProfileItemsAsync(string theirUsername);
    Task FollowUserAsync(string myUsername, string theirUsername);
    Task UnfollowUserAsync(string myUsername, string theirUsername);
    void RemoveProfileStatsCache();
    void RemoveHomeFeedCache();
}
