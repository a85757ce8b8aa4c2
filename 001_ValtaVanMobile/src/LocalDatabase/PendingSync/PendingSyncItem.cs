/*
 * Queued sync row: Timestamp is its key and Value holds the JSON of a DayMealPlanViewItem.
 */
using SQLite;

namespace ValtaVan.Mobile.LocalDatabase.PendingSync;

[Table("PendingSyncItem")]
public class PendingSyncItem
{
    [PrimaryKey]
    public long Timestamp { get; set; }
    public string Value { get; set; }
}
