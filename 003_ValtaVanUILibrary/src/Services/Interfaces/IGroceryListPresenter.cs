/*
 * Two GenerateGroceryItems overloads: plans are handled asynchronously and a single recipe
 * synchronously. Each may take an existing string-keyed grocery dictionary, null by default.
 */
using ValtaVan.Models.GroceryList;
using ValtaVan.UILibrary.Models;

namespace ValtaVan.UILibrary.Services.Interfaces;

public interface IGroceryListPresenter
{
    Task<IReadOnlyList<GroceryItem>> GenerateGroceryItems(IReadOnlyList<PlanSelected> plans, Dictionary<string, GroceryItem> groceryListInput = null);
    IReadOnlyList<GroceryItem> GenerateGroceryItems(RecipeViewItem recipe, Dictionary<string, GroceryItem> groceryListInput = null);
}
