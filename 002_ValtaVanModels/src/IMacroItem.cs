/*
 * A named item with nullable nutrient amounts keyed by NutrientType.
 */
using ValtaVan.Models.FoodApi;

namespace ValtaVan.Models;

public interface IMacroItem
{
    string Name { get; }
    IDictionary<NutrientType, double?> NutrientLookUp { get; }
}
