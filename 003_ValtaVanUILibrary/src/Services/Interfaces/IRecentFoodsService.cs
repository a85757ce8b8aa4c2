/*
 * Reads a read-only FoodViewItem list and adds one food asynchronously.
 */
using ValtaVan.UILibrary.Models;

namespace ValtaVan.UILibrary.Services.Interfaces;

public interface IRecentFoodsService
{
    Task<IReadOnlyList<FoodViewItem>> GetRecentFoods();
    Task AddFoodToHistory(FoodViewItem food);
}
