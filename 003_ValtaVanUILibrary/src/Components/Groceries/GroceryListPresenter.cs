/*
 * Builds a grocery list keyed by food id, either from selected meal plans or from a single recipe,
 * merging amounts into an optional existing dictionary. The dictionary passed in is updated in
 * place and also returned as an array of its values. The plan overload first sums direct meal
 * ingredients and recipe servings across all plans. It then fetches detailed recipes from the
 * service once and adds each recipe's foods, scaled to whole batches.
 */
using ValtaVan.Models.GroceryList;
using ValtaVan.UILibrary.Models;
using ValtaVan.UILibrary.Services.Interfaces;

namespace ValtaVan.UILibrary.Components.Groceries;

public class GroceryListPresenter : IGroceryListPresenter
{
    private readonly IValtaVanService _valtaVanService;

    public GroceryListPresenter(IValtaVanService valtaVanService)
    {
        _valtaVanService = valtaVanService;
    }

    public async Task<IReadOnlyList<GroceryItem>> GenerateGroceryItems(
        IReadOnlyList<PlanSelected> plans,
        Dictionary<string, GroceryItem>? groceryListInput = null)
    {
        // With no plans, the input items come back unchanged and the service is never called.
        if (plans.Count == 0)
        {
            return groceryListInput?.Values.ToArray() ?? Array.Empty<GroceryItem>();
        }

        var recipeServingsLookup = new Dictionary<string, double>();
        // The caller's dictionary is used directly, so its existing items get their amounts
        // increased.
        var groceryLookup = groceryListInput ?? new Dictionary<string, GroceryItem>();
        foreach (var plan in plans)
        {
            foreach (var food in plan.Plan.Meals.SelectMany(m => m.Ingredients))
            {
                // Duplicate food ids merge into one item. For example, with plan.Amount 2 and
                // UnitAmount 150, the item gains 300. Selected is reset so a changed item shows as
                // unchecked again.
                if (groceryLookup.TryGetValue(food.Id, out var currentItem))
                {
                    currentItem.Value += food.UnitAmount * plan.Amount;
                    currentItem.Description = currentItem.ToDescription();
                    currentItem.Selected = false;
                }
                else
                {
                    var newGroceryItem = new GroceryItem
                    {
                        Id = food.Id,
                        BrandName = food.BrandName,
                        Name = food.Name,
                        Selected = false,
                        UnitName = food.UnitName,
                        Value = food.UnitAmount * plan.Amount
                    };
                    newGroceryItem.Description = newGroceryItem.ToDescription();
                    groceryLookup.Add(food.Id, newGroceryItem);
                }
            }

            // Servings are summed per recipe id across all plans before any scaling, so batch
            // rounding happens once per recipe rather than once per plan.
            foreach (var recipeServing in plan.Plan.Meals.SelectMany(m => m.Recipes))
            {
                if (recipeServingsLookup.TryGetValue(recipeServing.Id, out var recipeValue))
                {
                    recipeServingsLookup[recipeServing.Id] += recipeServing.Servings * plan.Amount;
                }
                else
                {
                    recipeServingsLookup[recipeServing.Id] = recipeServing.Servings * plan.Amount;
                }
            }
        }

        // Detailed recipes are fetched once, after all plans are aggregated.
        var recipesDetailed = await _valtaVanService.GetDetailedRecipes();

        foreach (var pair in recipeServingsLookup)
        {
            var foundRecipe = recipesDetailed.FirstOrDefault(r => r.Id == pair.Key);
            // Recipe ids that are missing from the detailed list add no foods.
            if (foundRecipe != null)
            {
                // The needed servings are rounded up to whole recipe batches. For example, 5
                // servings of a recipe that yields 4 gives Ceiling(1.25) = 2, so each food's
                // UnitAmount is doubled.
                var multiplier = (int)Math.Ceiling(pair.Value / foundRecipe.ServingsInRecipe);
                foreach (var food in foundRecipe.Foods)
                {
                    if (groceryLookup.TryGetValue(food.Id, out var currentItem))
                    {
                        currentItem.Value += food.UnitAmount * multiplier;
                        currentItem.Description = currentItem.ToDescription();
                        currentItem.Selected = false;
                    }
                    else
                    {
                        var newGroceryItem = new GroceryItem
                        {
                            Id = food.Id,
                            BrandName = food.BrandName,
                            Name = food.Name,
                            Selected = false,
                            UnitName = food.UnitName,
                            Value = food.UnitAmount * multiplier
                        };
                        newGroceryItem.Description = newGroceryItem.ToDescription();
                        groceryLookup.Add(food.Id, newGroceryItem);
                    }
                }
            }
        }

        // Returns a snapshot array, so later changes to the dictionary do not alter it, although
        // the item objects themselves are shared.
        return groceryLookup.Values.ToArray();
    }

    /// <summary>
    /// Adds exactly one batch of the recipe's foods at their listed UnitAmount, with no serving
    /// scaling and no service call.
    /// </summary>
    public IReadOnlyList<GroceryItem> GenerateGroceryItems(
        RecipeViewItem recipe,
        Dictionary<string, GroceryItem>? groceryListInput = null)
    {
        var groceryLookup = groceryListInput ?? new Dictionary<string, GroceryItem>();
        foreach (var food in recipe.Foods)
        {
            if (groceryLookup.TryGetValue(food.Id, out var currentItem))
            {
                currentItem.Value += food.UnitAmount;
                currentItem.Description = currentItem.ToDescription();
                currentItem.Selected = false;
            }
            else
            {
                var newGroceryItem = new GroceryItem
                {
                    Id = food.Id,
                    BrandName = food.BrandName,
                    Name = food.Name,
                    Selected = false,
                    UnitName = food.UnitName,
                    Value = food.UnitAmount
                };
                newGroceryItem.Description = newGroceryItem.ToDescription();
                groceryLookup.Add(food.Id, newGroceryItem);
            }
        }

        return groceryLookup.Values.ToArray();
    }
}
