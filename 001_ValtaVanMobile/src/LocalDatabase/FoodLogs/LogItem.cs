/*
 * SQLite row for one saved food log, keyed by Key; all of its meals are kept as one JSON string in
 * MealsJson.
 */
using ValtaVan.Models.Plan;
using SQLite;

namespace ValtaVan.Mobile.LocalDatabase.FoodLogs;

[Table("LogItem")]
public class LogItem
{
    [PrimaryKey]
    public string Key { get; set; }
    public string Author { get; set; }
    public string EditedBy { get; set; }
    public bool IsFavorited { get; set; }
    public DateTime PublishDate { get; set; }
    public string MealsJson { get; set; }
    public string Name { get; set; } = string.Empty;
}
