/*
 * Holds only the time an analytics item was last updated.
 */
namespace ValtaVan.UILibrary.Models;

public class AnalyticsItem
{
    public DateTime LastUpdated { get; set; }
}
