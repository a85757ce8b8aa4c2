/*
 * One asynchronous service surface over foods, recipes, day meal plans, log goals, log plans, log
 * permissions, grocery lists and profiles, plus exception logging by username. Creates of foods,
 * recipes, day meal plans and grocery lists each return a string. Log goal and log plan reads come
 * in pairs: your own, and a ReadOnly form keyed by another username. Each permission change
 * returns the resulting LogPermissions.
 */
using ValtaVan.Models.Feed;
using ValtaVan.Models.GroceryList;
using ValtaVan.Models.Logging;
using ValtaVan.Models.Permissions;
using ValtaVan.Models.Plan;
using ValtaVan.Models.Profile;
using ValtaVan.Models.Recipe;
using ValtaVan.UILibrary.Models;

namespace ValtaVan.UILibrary.Services.Interfaces;

public interface IValtaVanService
{
    Task LogExceptionAsync(string username, string trace);
    Task<string> CreateFood(FoodViewItem food);
    Task<string> UpdateFood(FoodViewItem food);
    Task<IReadOnlyList<FoodViewItem>> GetAllFoods();
    Task DeleteIngredient(string foodId);
    /// <summary>
    /// Creation takes a RecipeHashItem with diet and category arrays, unlike UpdateRecipeAsync,
    /// which takes a RecipeViewItem.
    /// </summary>
    Task<string> CreateRecipeAsync(RecipeHashItem recipe, DietType[] dietsSelected, FoodCategoryType[] categoriesSelected);
    Task UpdateRecipeAsync(RecipeViewItem recipe);
    /// <summary>
    /// Returns a string array, where UpdateRecipeAsync returns nothing.
    /// </summary>
    Task<string[]> UpdateSavedRecipeAsync(RecipeViewItem recipe);
    Task SaveNewRecipeAsync(string id, string username);
    Task<IReadOnlyList<RecipeViewItem>> GetDetailedRecipes();
    Task<IReadOnlyList<RecipeOverviewItem>> GetOverviewRecipes();
    Task<RecipeViewItem> GetRecipeAsync(string id);
    /// <summary>
    /// Returns a read-only string list, separate from DeleteRecipeFromPlansAsync.
    /// </summary>
    Task<IReadOnlyList<string>> DeleteRecipeAsync(string id);
    Task DeleteRecipeFromPlansAsync(string id);
    Task<string> CreateDayMealPlan(DayMealPlanViewItem dayMealPlan);
    Task FavoriteDayMealPlanAsync(string id, string username);
    Task UpdateFavoritedDayMealPlanAsync(DayMealPlanViewItem request);
    Task<IReadOnlyList<PlanOverviewItem>> GetOverviewPlans();
    Task<IReadOnlyList<DayMealPlanViewItem>> GetDetailedPlans();
    Task<DayMealPlanViewItem> GetDayMealPlanAsync(string id);
    Task DeleteDayMealPlan(string id);
    Task SetLogGoalsAsync(LogGoals logGoals);
    Task<LogGoals> GetLogGoalsAsync();
    Task<LogGoals> GetReadOnlyLogGoalsAsync(string username);
    Task<DayMealPlanViewItem> GetLogPlanAsync(DateTime date);
    /// <summary>
    /// Keyed by a long timestamp here, but read back by DateTime in GetLogPlanAsync.
    /// </summary>
    Task CreateLogPlan(long timestamp, DayMealPlanViewItem dayMealPlan);
    Task<DayMealPlanViewItem> GetReadOnlyLogPlanAsync(DateTime date, string username);
    Task<LogPermissions> GetLogUserPermissionsAsync();
    Task<LogPermissions> ShareLogUserPermissionsAsync(string usernameToShareWith);
    Task<LogPermissions> RemoveGrantedLogPermissionsAsync(string usernameToRemove);
    Task<LogPermissions> RemoveMyLogPermissionsAsync(string usernameToRemove);
    Task<IReadOnlyList<GroceryListOverviewItem>> GetOverviewGroceryLists();
    Task<string> CreateGroceryList(GroceryList groceryList);
    /// <summary>
    /// The only save call here that returns a bool.
    /// </summary>
    Task<bool> SaveGroceryList(string username, string id);
    Task<GroceryList> GetGroceryListAsync(string id);
    Task DeleteGroceryList(string id);
    Task<ProfileResponse> GetProfileInfoAsync(string username);
    Task<RecipeViewItem> GetProfileRecipeAsync(string username, string recipeId);
    Task<DayMealPlanViewItem> GetProfilePlanAsync(string username, string planId);
}
