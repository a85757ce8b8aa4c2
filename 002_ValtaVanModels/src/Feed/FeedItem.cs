/*
 * One entry of an activity feed: its id, author, object and foreign id, plus calories, protein,
 * carbs and fat to display.
 */
namespace ValtaVan.Models.Feed;

public class FeedItem
{
    public string? Id { get; set; }
    public string? Author { get; set; }
    public string? Object { get; set; }
    public string? Foreign_id { get; set; }
    public double Calories { get; set; }
    public double Protein { get; set; }
    public double Carbs { get; set; }
    public double Fat { get; set; }
}
