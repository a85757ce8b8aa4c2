/*
 * Holds whether a profile is followed and its two follow counts.
 */
namespace ValtaVan.UILibrary.Models;

public class ProfileStats
{
    public bool IsFollowing { get; set; }
    public int FollowingCount { get; set; }
    public int FollowerCount { get; set; }
}
