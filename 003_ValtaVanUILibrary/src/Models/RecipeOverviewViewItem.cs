/*
 * View-side copy of a recipe overview item: id, name, publish date, nutrients, favorite flag,
 * author, editor, and diet and food types.
 */
using ValtaVan.Models.Feed;
using ValtaVan.Models.FoodApi;
using ValtaVan.Models.Recipe;

namespace ValtaVan.UILibrary.Models;

public class RecipeOverviewViewItem
{
    public RecipeOverviewViewItem(RecipeOverviewItem item)
    {
        Id = item.Id;
        Name = item.Name;
        PublishDate = item.PublishDate;
        // The nutrient dictionary and both type lists are assigned by reference, so they stay
        // shared with the source overview item.
        NutrientLookUp = item.NutrientLookUp;
        IsFavorited = item.IsFavorited;
        EditedBy = item.EditedBy;
        Author = item.Author;
        DietTypes = item.DietTypes;
        FoodTypes = item.FoodTypes;
    }
    public string Id { get; set; }
    public string Name { get; set; }
    /// <summary>
    /// When the recipe was first published.
    /// </summary>
    public DateTime PublishDate { get; set; }
    public IDictionary<NutrientType, double?> NutrientLookUp { get; set; }
    public bool IsFavorited { get; set; }
    public string EditedBy { get; set; }
    public string Author { get; set; }
    public IReadOnlyList<DietType> DietTypes { get; set; }
    public IReadOnlyList<FoodCategoryType> FoodTypes { get; set; }
}
