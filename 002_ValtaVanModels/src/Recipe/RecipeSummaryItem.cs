/*
 * Holds a recipe's summary fields and compares two summaries value by value, including their
 * nutrient maps.
 */
using ValtaVan.Models.Feed;
using ValtaVan.Models.FoodApi;

namespace ValtaVan.Models.Recipe;

public class RecipeSummaryItem
{
    public string? Id { get; set; }
    public string? Name { get; set; }
    public int ServingsInRecipe { get; set; }
    public IDictionary<NutrientType, double?>? NutrientLookUp { get; set; }
    public string? Author { get; set; }
    public string? EditedBy { get; set; }
    public bool IsFavorited { get; set; }
    public IReadOnlyList<DietType>? DietTypes { get; set; }
    public IReadOnlyList<FoodCategoryType>? FoodTypes { get; set; }

    /// <summary>
    /// Returns false at the first difference in id, author, editor, favorite flag, name or
    /// servings. It then requires both nutrient maps to have the same count and the same value for
    /// every key. For example, {Calories: 200} and {Calories: null} differ. Both maps and the other
    /// item must be non-null, and the diet and food type lists are not compared.
    /// </summary>
    public bool AreEqual(RecipeSummaryItem other)
    {
        if (Id != other.Id) return false;
        if (Author != other.Author) return false;
        if (EditedBy != other.EditedBy) return false;
        if (IsFavorited != other.IsFavorited) return false;
        if (Name != other.Name) return false;
        if (ServingsInRecipe != other.ServingsInRecipe) return false;
        if (NutrientLookUp!.Count != other.NutrientLookUp!.Count) return false;

        foreach (var (key, value) in NutrientLookUp!)
        {
            if (!other.NutrientLookUp!.TryGetValue(key, out var otherValue)) return false;
            if (value != otherValue) return false;
        }

        return true;
    }
}
