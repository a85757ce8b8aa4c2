/*
 * Sends a nutrient-goal map, which starts empty, together with a long timestamp.
 */
using ValtaVan.Models.FoodApi;

namespace ValtaVan.Models.Logging;

public class LogGoalsRequest
{
    public IDictionary<NutrientType, double> LookUp { get; set; } = new Dictionary<NutrientType, double>();
    public long Timestamp { get; set; }
}
