/*
 * Describes one meal that holds optional recipe servings and food entries; Id defaults to a new
 * GUID string.
 */
using ValtaVan.Models.Food;
using ValtaVan.Models.Recipe;

namespace ValtaVan.Models.Plan;

public class MealDetailItem
{
    public string Id { get; init; } = Guid.NewGuid().ToString();
    public string? Name { get; set; }
    public IReadOnlyList<RecipeServingAmountDetail>? Recipes { get; set; }
    public IReadOnlyList<FoodDetailItem>? Foods { get; set; }
}
