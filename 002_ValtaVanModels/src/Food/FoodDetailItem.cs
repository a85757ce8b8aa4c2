/*
 * Holds one food entry: name, brand, food group, chosen unit and amount, selectable measures,
 * ingredient text, photo URL, creation time and a map of nutrient type to nullable value. Meals,
 * recipes and requests carry it, and Id defaults to a fresh GUID string unless an initializer sets
 * it.
 */
using ValtaVan.Models.FoodApi;

namespace ValtaVan.Models.Food;

public class FoodDetailItem
{
    public string Id { get; init; } = Guid.NewGuid().ToString();
    public string? Name { get; set; }
    public string? BrandName { get; set; }
    public long? FoodGroup { get; set; }
    public IReadOnlyList<FoodMeasure>? FoodMeasures { get; set; }
    public string? UnitName { get; set; }
    public double? Multiplier { get; set; }
    public double UnitAmount { get; set; }
    public string? IngredientStatement { get; set; }
    public string? PhotoUrl { get; set; }
    public DateTime Created { get; set; }
    public IDictionary<NutrientType, double?>? NutrientsPerUnitLookUp { get; set; }
}
