/*
 * Follow stats, plus follower and following lists that take an int offset and return string
 * arrays. It also declares follow, unfollow and grocery-list sharing by username.
 */
using ValtaVan.Models.Profile;

namespace ValtaVan.UILibrary.Services.Interfaces;

public interface IGetStreamService
{
    Task<ProfileStatsResponse> GetFollowStatsAsync(string username);
    Task<string[]> GetFollowersAsync(string username, int offset);
    Task<string[]> GetFollowingAsync(string username, int offset);
    Task FollowUserAsync(string username);
    Task ShareGroceryListAsync(string username, string listId);
    Task UnfollowUserAsync(string username);
}
