/*
 * Gathers a user's ingredients, recipes, plans and grocery lists into four dictionaries keyed by
 * string, each starting empty.
 */
using ValtaVan.Models.Food;
using ValtaVan.Models.GroceryList;
using ValtaVan.Models.Plan;
using ValtaVan.Models.Recipe;

namespace ValtaVan.Models.Hash;

public class UserDataHash
{
    public IDictionary<string, FoodDetailItem> Ingredients { get; set; } =
        new Dictionary<string, FoodDetailItem>();
    public IDictionary<string, RecipeHashItem> Recipes { get; set; } = new Dictionary<string, RecipeHashItem>();
    public IDictionary<string, PlanHashItem> Plans { get; set; } = new Dictionary<string, PlanHashItem>();
    /// <summary>
    /// The type is written as GroceryList.GroceryList because a bare GroceryList here resolves to
    /// the ValtaVan.Models.GroceryList namespace.
    /// </summary>
    public IDictionary<string, GroceryList.GroceryList> GroceryLists { get; set; } =
        new Dictionary<string, GroceryList.GroceryList>();
}
