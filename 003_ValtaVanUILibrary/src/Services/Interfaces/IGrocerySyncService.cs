/*
 * Declares one asynchronous SaveAsync taking a whole GroceryList.
 */
using ValtaVan.Models.GroceryList;

namespace ValtaVan.UILibrary.Services.Interfaces;

public interface IGrocerySyncService
{
    Task SaveAsync(GroceryList groceryList);
}
