/*
 * Stores a recipe with its foods and full nutrient map. It projects that data into an overview
 * with five headline nutrients or into a detail item with newly built food entries. ToOverviewItem
 * needs NutrientLookUp to be non-null, and ToDetailItem needs Foods to be non-null; Foods starts
 * as an empty array but can be set to null.
 */
using ValtaVan.Models.Food;
using ValtaVan.Models.Feed;
using ValtaVan.Models.FoodApi;

namespace ValtaVan.Models.Recipe;

public class RecipeHashItem
{
    public string? Id { get; set; }
    public string? Name { get; set; }
    public int ServingsInRecipe { get; set; }
    public string? Instructions { get; set; }
    public DateTime PublishDate { get; set; }
    public IReadOnlyList<FoodDetailItem>? Foods { get; set; } = Array.Empty<FoodDetailItem>();
    public IDictionary<NutrientType, double?>? NutrientLookUp { get; set; }
    public string? Author { get; set; }
    public string? EditedBy { get; set; }
    public bool IsFavorited { get; set; }
    public IReadOnlyList<DietType>? DietTypes { get; set; }
    public IReadOnlyList<FoodCategoryType>? FoodTypes { get; set; }
    
    /// <summary>
    /// Selects the same five keys as the plan overview (calories, protein, carbs, fat and dietary
    /// fiber), each null when missing from the source. Unlike the plan version, this method also
    /// copies the author, editor and the diet and food type lists; those lists are shared
    /// references, not copies.
    /// </summary>
    public RecipeOverviewItem ToOverviewItem()
    {
        return new RecipeOverviewItem
        {
            Id = Id, Name = Name, PublishDate = PublishDate, NutrientLookUp = new Dictionary<NutrientType, double?>
            {
                {NutrientType.Calories, NutrientLookUp!.TryGetValue(NutrientType.Calories, out var calories) ? calories : null},
                {NutrientType.Protein, NutrientLookUp!.TryGetValue(NutrientType.Protein, out var protein) ? protein : null},
                {NutrientType.Carbs, NutrientLookUp!.TryGetValue(NutrientType.Carbs, out var carbs) ? carbs : null},
                {NutrientType.Fat, NutrientLookUp!.TryGetValue(NutrientType.Fat, out var fat) ? fat : null},
                {NutrientType.DietaryFiber, NutrientLookUp!.TryGetValue(NutrientType.DietaryFiber, out var fiber) ? fiber : null},
            },
            IsFavorited = IsFavorited, EditedBy = EditedBy, Author = Author, DietTypes = DietTypes, FoodTypes = FoodTypes
        };
    }

    /// <summary>
    /// Copies each food into a new FoodDetailItem, rebuilding its measures as a new FoodMeasure
    /// array; a null FoodMeasures stays null. Each food's nutrient map is shared, and its Created
    /// and FoodGroup stay at their defaults. Servings and instructions are copied across, while
    /// NoImageExists is left false.
    /// </summary>
    public RecipeDetailItem ToDetailItem()
    {
        return new RecipeDetailItem
        {
            Id = Id, Name = Name, Instructions = Instructions, PublishDate = PublishDate,
            ServingsInRecipe = ServingsInRecipe,
            Foods = Foods!.Select(i => new FoodDetailItem()
            {
                Id = i.Id,
                Name = i.Name,
                BrandName = i.BrandName,
                UnitName = i.UnitName,
                Multiplier = i.Multiplier,
                UnitAmount = i.UnitAmount,
                IngredientStatement = i.IngredientStatement,
                PhotoUrl = i.PhotoUrl,
                NutrientsPerUnitLookUp = i.NutrientsPerUnitLookUp,
                FoodMeasures = i.FoodMeasures?.Select(f => new FoodMeasure
                {
                    Amount = f.Amount, Multiplier = f.Multiplier, UnitName = f.UnitName
                }).ToArray()
            }).ToArray(),
            IsFavorited = IsFavorited, Author = Author, EditedBy = EditedBy, FoodTypes = FoodTypes,
            DietTypes = DietTypes
        };
    }
}
