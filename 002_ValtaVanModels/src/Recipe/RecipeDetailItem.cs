/*
 * Full view of a recipe: instructions, publish date, servings, food entries, author, editor,
 * favorite and no-image flags, and diet and food category lists. Foods defaults to an empty array.
 * RecipeHashItem.ToDetailItem builds this type but never sets NoImageExists, so it comes back
 * false.
 */
using ValtaVan.Models.Food;
using ValtaVan.Models.Feed;

namespace ValtaVan.Models.Recipe;

public class RecipeDetailItem
{
    public string? Id { get; set; }
    public string? Name { get; set; }
    public string? Instructions { get; set; }
    public DateTime PublishDate { get; set; }
    public int ServingsInRecipe { get; set; }
    public IReadOnlyList<FoodDetailItem>? Foods { get; set; } = Array.Empty<FoodDetailItem>();
    public string? Author { get; set; }
    public string? EditedBy { get; set; }
    public bool IsFavorited { get; set; }
    public bool NoImageExists { get; set; }
    public IReadOnlyList<DietType>? DietTypes { get; set; }
    public IReadOnlyList<FoodCategoryType>? FoodTypes { get; set; }
}
