/*
 * Light recipe summary for lists: id, name, publish date, favorite flag, author, editor, diet and
 * food category lists, and a nutrient map. RecipeHashItem.ToOverviewItem limits that map to five
 * keys.
 */
using ValtaVan.Models.Feed;
using ValtaVan.Models.FoodApi;

namespace ValtaVan.Models.Recipe;

public class RecipeOverviewItem
{
    public string? Id { get; set; }
    public string? Name { get; set; }
    public DateTime PublishDate { get; set; }
    public IDictionary<NutrientType, double?>? NutrientLookUp { get; set; }
    public bool IsFavorited { get; set; }
    public string? EditedBy { get; set; }
    public string? Author { get; set; }
    public IReadOnlyList<DietType>? DietTypes { get; set; }
    public IReadOnlyList<FoodCategoryType>? FoodTypes { get; set; }
}
