/*
 * Carries two counts for a profile: followers and following.
 */
namespace ValtaVan.Models.Profile;

public class ProfileStatsResponse
{
    public int FolowersCount { get; set; }
    public int FollowingCount { get; set; }
}
