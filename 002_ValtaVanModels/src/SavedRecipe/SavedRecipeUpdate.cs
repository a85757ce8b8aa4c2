/*
 * Sends a recipe's servings, food entries and instructions with a long timestamp; Id defaults to a
 * new GUID string and Foods to an empty array.
 */
using ValtaVan.Models.Food;

namespace ValtaVan.Models.SavedRecipe;

public class SavedRecipeUpdate
{
    public string Id { get; init; } = Guid.NewGuid().ToString();
    public int ServingsInRecipe { get; set; }
    public IReadOnlyList<FoodDetailItem> Foods { get; set; } = Array.Empty<FoodDetailItem>();
    public string? Instructions { get; set; }
    public long Timestamp { get; set; }
}
