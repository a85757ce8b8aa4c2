/*
 * Stores a plan with its meals and its full nutrient map. It projects that data into two smaller
 * shapes: an overview holding five headline nutrients, and a detail item built from newly created
 * meal, food, measure and recipe-summary objects. Both projections dereference members marked with
 * !, so those members must be set before either method is called, or the call throws.
 */
using ValtaVan.Models.Food;
using ValtaVan.Models.FoodApi;
using ValtaVan.Models.Recipe;

namespace ValtaVan.Models.Plan;

public class PlanHashItem
{
    public string? Id { get; set; }
    public string? Name { get; set; }
    public DateTime PublishDate { get; set; }
    public IReadOnlyList<MealDetailItem>? Meals { get; set; }
    /// <summary>
    /// This map is keyed by nutrient type with nullable values; ToOverviewItem reads only five of
    /// its keys.
    /// </summary>
    public IDictionary<NutrientType, double?>? NutrientLookUp { get; set; }
    public string? Author { get; set; }
    public string? EditedBy { get; set; }
    public bool IsFavorited { get; set; }
    
    /// <summary>
    /// Copies the id, name, publish date and favorite flag, then builds a new map with exactly five
    /// keys: calories, protein, carbs, fat and dietary fiber. Each key takes the stored value, or
    /// null when the key is absent. For example, a map holding only Calories 500 yields Calories
    /// 500 plus four null entries. NutrientLookUp must be non-null, and Author and EditedBy are not
    /// carried over.
    /// </summary>
    public PlanOverviewItem ToOverviewItem()
    {
        return new PlanOverviewItem
        {
            Id = Id, Name = Name, PublishDate = PublishDate, NutrientLookUp = new Dictionary<NutrientType, double?>
            {
                {NutrientType.Calories, NutrientLookUp!.TryGetValue(NutrientType.Calories, out var calories) ? calories : null},
                {NutrientType.Protein, NutrientLookUp!.TryGetValue(NutrientType.Protein, out var protein) ? protein : null},
                {NutrientType.Carbs, NutrientLookUp!.TryGetValue(NutrientType.Carbs, out var carbs) ? carbs : null},
                {NutrientType.Fat, NutrientLookUp!.TryGetValue(NutrientType.Fat, out var fat) ? fat : null},
                {NutrientType.DietaryFiber, NutrientLookUp!.TryGetValue(NutrientType.DietaryFiber, out var fiber) ? fiber : null},
            },
            IsFavorited = IsFavorited
        };
    }

    /// <summary>
    /// Rebuilds the meals, foods, food measures and recipe summaries as new objects with equal
    /// values. Nutrient maps and the diet and food type lists are assigned by reference, so they
    /// remain shared with this item. Meals, each meal's Foods and Recipes, and each serving's
    /// Recipe must be non-null; a null FoodMeasures stays null. Food ids keep their source values,
    /// while Created and FoodGroup are left at their defaults.
    /// </summary>
    public PlanDetailItem ToDetailItem()
    {
        return new PlanDetailItem
        {
            Id = Id, Name = Name, Author = Author, IsFavorited = IsFavorited, EditedBy = EditedBy,
            PublishDate = PublishDate,
            Meals = Meals!.Select(m => new MealDetailItem
            {
                Id = m.Id,
                Name = m.Name,
                Foods = m.Foods!.Select(i => new FoodDetailItem()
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
                Recipes = m.Recipes!.Select(r => new RecipeServingAmountDetail
                {
                    Recipe = new RecipeSummaryItem
                    {
                        Id = r.Recipe!.Id, Name = r.Recipe.Name, ServingsInRecipe = r.Recipe.ServingsInRecipe,
                        NutrientLookUp = r.Recipe.NutrientLookUp, IsFavorited = r.Recipe.IsFavorited,
                        Author = r.Recipe.Author, EditedBy = r.Recipe.EditedBy, FoodTypes = r.Recipe.FoodTypes, DietTypes = r.Recipe.DietTypes
                    },
                    Servings = r.Servings
                }).ToArray()
            }).ToArray()
        };
    }
}
