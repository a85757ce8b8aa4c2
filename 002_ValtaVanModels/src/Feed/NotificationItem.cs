/*
 * One activity inside a notification group.
 */
namespace ValtaVan.Models.Feed;

public class NotificationItem
{
    public string? Verb { get; set; }
    public string? Object { get; set; }
    public string? Foreign_id { get; set; }
}
