/*
 * Collects one long timestamp for each user data category (logs, log goals, foods, recipes,
 * templates, groceries and food history), plus optional Android and iOS version numbers.
 */
using ValtaVan.Models.Version;

namespace ValtaVan.Models.Hash;

public class TimestampAndVersion
{
    public long LogsTimestamp { get; set; }
    public long LogGoalsTimestamp { get; set; }
    public long FoodsTimestamp { get; set; }
    public long RecipesTimestamp { get; set; }
    public long TemplatesTimestamp { get; set; }
    public long GroceriesTimestamp { get; set; }
    public long FoodHistoryTimestamp { get; set; }
    public MauiVersionNumber? AndroidVersion { get; set; }
    public MauiVersionNumber? IosVersion { get; set; }
}
