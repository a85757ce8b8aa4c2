/*
 * Maps each nutrient type to a numeric goal; the map starts empty.
 */
using ValtaVan.Models.FoodApi;

namespace ValtaVan.Models.Logging;

public class LogGoals
{
    public IDictionary<NutrientType, double> LookUp { get; set; } = new Dictionary<NutrientType, double>();
}
