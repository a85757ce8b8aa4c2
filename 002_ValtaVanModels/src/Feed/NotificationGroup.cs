/*
 * A group of notification activities with a verb, a seen flag and a creation time; Activities
 * defaults to an empty list.
 */
namespace ValtaVan.Models.Feed;

public class NotificationGroup
{
    public string? Id { get; set; }
    public string? Verb { get; set; }
    public bool Is_seen { get; set; }
    public DateTime Created_at { get; set; }
    public IReadOnlyList<NotificationItem> Activities { get; set; } = Array.Empty<NotificationItem>();
}
