/*
 * Returns a FoodViewItem from a name, a nixItemId or a upc, and answers a TypeAheadRequest with a
 * TypeAheadResponse.
 */
using ValtaVan.Models.FoodApi;
using ValtaVan.UILibrary.Models;

namespace ValtaVan.UILibrary.Services.Interfaces;

public interface INutritionixService
{
    Task<FoodViewItem> GetCommonAsync(string name);
    Task<FoodViewItem> GetBrandedAsync(string nixItemId);
    Task<FoodViewItem> GetByUPCAsync(string upc);
    Task<TypeAheadResponse> SearchAsync(TypeAheadRequest request);
}
