/*
 * Pairs a recipe summary with a number of servings, stored as a double so partial servings fit.
 */
namespace ValtaVan.Models.Recipe;

public class RecipeServingAmountDetail
{
    public double Servings { get; set; }
    public RecipeSummaryItem? Recipe { get; set; }
}
