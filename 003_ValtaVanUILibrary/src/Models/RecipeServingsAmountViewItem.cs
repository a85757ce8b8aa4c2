/*
 * Pairs a recipe summary with a serving count and exposes nutrients scaled by that count, computed
 * fresh on each read. An instance comes from a stored detail through Create, from a full recipe
 * view item at one serving, or as a copy of another instance. ToDatabaseModel turns it back into
 * the stored shape and hands over the same summary object.
 */
using ValtaVan.Models;
using ValtaVan.Models.FoodApi;
using ValtaVan.Models.Recipe;

namespace ValtaVan.UILibrary.Models;

public class RecipeServingsAmountViewItem : IMacroItem
{
    public RecipeServingsAmountViewItem() { }
    /// <summary>
    /// A copy gets a new summary and a new nutrient dictionary, so changing the copy's values
    /// leaves the source untouched; the diet and food type lists stay shared.
    /// </summary>
    public RecipeServingsAmountViewItem(RecipeServingsAmountViewItem recipe)
    {
        Servings = recipe.Servings;
        Recipe = new RecipeSummaryItem
        {
            Id = recipe.Recipe.Id,
            Name = recipe.Recipe.Name,
            ServingsInRecipe = recipe.Recipe.ServingsInRecipe,
            NutrientLookUp = recipe.Recipe.NutrientLookUp.ToDictionary(k => k.Key, v => v.Value),
            IsFavorited = recipe.Recipe.IsFavorited,
            Author = recipe.Recipe.Author,
            EditedBy = recipe.Recipe.EditedBy,
            FoodTypes = recipe.Recipe.FoodTypes,
            DietTypes = recipe.Recipe.DietTypes
        };
    }
    /// <summary>
    /// The recipe's NutrientLookUp is already per serving, so starting at one serving makes the
    /// scaled values equal the recipe's per-serving values.
    /// </summary>
    public RecipeServingsAmountViewItem(RecipeViewItem recipe)
    {
        Servings = 1;
        Recipe = new RecipeSummaryItem
        {
            Id = recipe.Id,
            Name = recipe.Name,
            ServingsInRecipe = recipe.ServingsInRecipe,
            NutrientLookUp = recipe.NutrientLookUp.ToDictionary(k => k.Key, v => v.Value),
            IsFavorited = recipe.IsFavorited,
            Author = recipe.Author,
            EditedBy = recipe.EditedBy,
            FoodTypes = recipe.FoodTypes,
            DietTypes= recipe.DietTypes
        };
    }
    public double Servings { get; set; }
    public RecipeSummaryItem Recipe { get; set; }
    public string Id => Recipe.Id;
    public string Name => Recipe.Name;
    public string DisplayText => GenerateDisplayText();
    public IDictionary<NutrientType, double?> NutrientLookUp => GenerateNutrients();

    public RecipeServingAmountDetail ToDatabaseModel()
    {
        return new RecipeServingAmountDetail
        {
            Servings = this.Servings,
            Recipe = Recipe
        };
    }

    public static RecipeServingsAmountViewItem Create(RecipeServingAmountDetail recipeServingsAmount)
    {
        return new RecipeServingsAmountViewItem
        {
            Servings = recipeServingsAmount.Servings,
            Recipe = recipeServingsAmount.Recipe,
        };
    }

    private IDictionary<NutrientType, double?> GenerateNutrients()
    {
        // Each stored value is multiplied by Servings; for example, 150 calories at 2.5 servings
        // gives 375. A null value stays null.
        return Recipe.NutrientLookUp.ToDictionary(
            k => k.Key,
            v => v.Value * Servings
            );
    }

    private string GenerateDisplayText()
    {
        return $"{Recipe.Name} ({Servings} Serving)";
    }
}
