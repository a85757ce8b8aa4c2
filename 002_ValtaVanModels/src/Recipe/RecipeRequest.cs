/*
 * Sends a recipe to be saved: name, servings, food entries, instructions, diet lists, category
 * lists and a long timestamp. Id defaults to a new GUID string and Foods to an empty array. The
 * food category list is named CategoryTypes here, not FoodTypes.
 */
using ValtaVan.Models.Feed;
using ValtaVan.Models.Food;

namespace ValtaVan.Models.Recipe;

public class RecipeRequest
{
    public string? Id { get; init; } = Guid.NewGuid().ToString();
    public string? Name { get; set; }
    public int ServingsInRecipe { get; set; }
    public IReadOnlyList<FoodDetailItem> Foods { get; set; } = Array.Empty<FoodDetailItem>();
    public string? Instructions { get; set; }
    public IReadOnlyList<DietType>? DietTypes { get; set; }
    public IReadOnlyList<FoodCategoryType>? CategoryTypes { get; set; }
    public long Timestamp { get; set; }
}
