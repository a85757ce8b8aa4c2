/*
 * Client-side service that sends writes for foods, recipes, meal plans, grocery lists, log goals
 * and logs to HTTP endpoints, and mirrors successful writes into local databases. Reads first
 * await the shared `_mauiMessenger.TimestampTask`, pass its result to the matching
 * `IDataSyncService` initializer for that data type, and then read from `_syncDatabase`. Most
 * writes take one Unix timestamp, send it with the request, and on success store that same
 * timestamp through `_localTimestampService` before upserting or deleting the local item. Other
 * writes replace `TimestampTask` with a fresh `_dataSyncService.Initialize()`, so later reads wait
 * for a full resync. Log plans and log goals use separate local stores: `_logsDatabase` and a JSON
 * cache entry in `_cacheItemDatabase`.
 */
using ValtaVan.Mobile.LocalDatabase;
using ValtaVan.Mobile.LocalDatabase.FoodLogs;
using ValtaVan.Mobile.LocalDatabase.Syncing;
using ValtaVan.Mobile.Services.Interfaces;
using ValtaVan.Models.Extensions;
using ValtaVan.Models.Food;
using ValtaVan.Models.GroceryList;
using ValtaVan.Models.Hash;
using ValtaVan.Models.Logging;
using ValtaVan.Models.Profile;
using ValtaVan.Models.Recipe;
using ValtaVan.Models.Subscription;
using ValtaVan.UILibrary.Adapters;
using ValtaVan.UILibrary.Models;
using ValtaVan.UILibrary.Models.Dictionaries;
using ValtaVan.UILibrary.Services.Interfaces;
using Newtonsoft.Json;
using System.Globalization;
using ValtaVan.Models.Plan;
using ValtaVan.Models.Feed;
using ValtaVan.Models.SavedRecipe;
using ValtaVan.Models.SavedPlan;
using ValtaVan.Models.Permissions;

namespace ValtaVan.Mobile.Services;

public class MobileValtaVanService : IValtaVanService
{
    #region Private Fields

    private readonly IHttpClientHelper _httpClientHelper;
    /// <summary>
    /// Shared holder of `TimestampTask`. Every read method awaits it before initializing its data
    /// type, and several write methods reassign it, so a read issued after such a write waits for
    /// that resync to finish.
    /// </summary>
    private readonly MauiMessenger _mauiMessenger;
    private readonly ILocalTimestampService _localTimestampService;
    private readonly LogsDatabase _logsDatabase;
    private readonly SyncDatabase _syncDatabase;
    private readonly CacheItemDatabase _cacheItemDatabase;
    private readonly IDataSyncService _dataSyncService;
    /// <summary>
    /// Endpoint paths are relative. Other methods pass their endpoint strings inline instead of
    /// using constants.
    /// </summary>
    private const string LogEndpoint = "api/log/error";
    private const string DeleteUserEndpoint = "api/user/delete";
    private const string CheckoutSession = "api/checkout/session";
    private const string UserPortalSession = "api/portal/session";
    private const string IsPremiumUser = "api/user/premium";
    private const string ProfileEndpoint = "api/profile";

    #endregion Private Fields

    #region Constructors

    public MobileValtaVanService(IHttpClientHelper httpClientHelper, MauiMessenger mauiMessenger, 
        ILocalTimestampService timestampService, LogsDatabase logsDatabase, SyncDatabase syncDatabase,
        CacheItemDatabase cacheItemDatabase, IDataSyncService dataSyncService)
    {
        _httpClientHelper = httpClientHelper;
        _mauiMessenger = mauiMessenger;
        _localTimestampService = timestampService;
        _logsDatabase = logsDatabase;
        _syncDatabase = syncDatabase;
        _cacheItemDatabase = cacheItemDatabase;
        _dataSyncService = dataSyncService;
    }

    #endregion Constructors

    #region Subscription Calls

    public Task<PremiumResponse?> IsPremiumUserAsync()
    {
        // Returns the helper's task directly without awaiting, so nothing here runs after the
        // request completes.
        return _httpClientHelper.GetAsync<PremiumResponse>(IsPremiumUser);
    }

    public Task<SessionResponse?> StartCheckoutSessionAsync(SessionRequest request)
    {
        return _httpClientHelper.PostAsync<SessionRequest, SessionResponse>(request, CheckoutSession);
    }

    public Task<SessionResponse?> StartPortalSessionAsync(SessionRequest request)
    {
        return _httpClientHelper.PostAsync<SessionRequest, SessionResponse>(request, UserPortalSession);
    }

    #endregion

    #region Logging

    public async Task LogExceptionAsync(string username, string trace)
    {
        // The user name and trace are joined with a colon and a space, so "user" and "stack"
        // become "user: stack".
        var logInfo = new LogInfo { Message = username + ": " + trace };
        await _httpClientHelper.PostAsync(logInfo, LogEndpoint);
    }

    #endregion Logging

    #region Foods

    /// <summary>
    /// Creates food and returns an error message (null if no error occurred).
    /// </summary>
    /// <param name="food"></param>
    /// <returns></returns>
    public async Task<string?> CreateFood(FoodViewItem food)
    {
        // One timestamp is taken and used for both the request and the local timestamp record, so
        // the client's stored sync point matches the value the server received.
        var timestamp = DateTime.UtcNow.ToUnixTimestamp();
        var foodRequest = new FoodRequest
        {
            FoodDetailItem = food.ToDatabaseModel(),
            Timestamp = timestamp
        };

        var result = await _httpClientHelper.PostAsync(foodRequest, "api/syncnewingredients");

        // A null result is treated as success. Only then are the local Foods timestamp and the
        // stored item updated; when the server returns a message, nothing local changes and the
        // message goes back to the caller.
        if(result == null)
        {
            await _localTimestampService.SetTimestampAsync(TimestampType.Foods, timestamp);
            // Upserts the converted model keyed by its own Id under the Foods type, so the next
            // `GetAllFoods` sees it without waiting for a server download.
            await _syncDatabase.UpsertItemAsync<FoodDetailItem>(foodRequest.FoodDetailItem.Id, TimestampType.Foods, foodRequest.FoodDetailItem);
        }

        return result;
    }

    /// <summary>
    /// Same flow as `CreateFood`, differing only in the endpoint the request is posted to.
    /// </summary>
    public async Task<string?> UpdateFood(FoodViewItem food)
    {
        var timestamp = DateTime.UtcNow.ToUnixTimestamp();
        var foodRequest = new FoodRequest
        {
            FoodDetailItem = food.ToDatabaseModel(),
            Timestamp = timestamp
        };

        var result = await _httpClientHelper.PostAsync(foodRequest, "api/syncingredients");
        if (result == null)
        {
            await _localTimestampService.SetTimestampAsync(TimestampType.Foods, timestamp);
            await _syncDatabase.UpsertItemAsync<FoodDetailItem>(foodRequest.FoodDetailItem.Id, TimestampType.Foods, foodRequest.FoodDetailItem);
        }

        return result;
    }

    public async Task<IReadOnlyList<FoodViewItem>> GetAllFoods()
    {
        // Awaiting the shared task makes sure any resync started by an earlier write has finished
        // before foods are initialized from its timestamps.
        var timestampAndVersion = await _mauiMessenger.TimestampTask;
        await _dataSyncService.InitializeFoods(timestampAndVersion);
        
        var foods = await _syncDatabase.GetItemsAsync<FoodDetailItem>(TimestampType.Foods);

        return foods.Select(FoodViewItem.Create).ToArray();
    }

    public async Task DeleteIngredient(string foodId)
    {
        var timestamp = DateTime.UtcNow.ToUnixTimestamp();
        // The id and timestamp are part of the URL path. Only a success status triggers the local
        // timestamp update and deletion; any other status leaves the local copy in place.
        var response = await _httpClientHelper.HttpClient.DeleteAsync($"api/syncingredients/{foodId}/{timestamp}");
        if (response.IsSuccessStatusCode)
        {
            await _localTimestampService.SetTimestampAsync(TimestampType.Foods, timestamp);
            await _syncDatabase.DeleteItemAsync(foodId);
        }
    }

    #endregion Foods

    #region Recipes

    /// <summary>
    /// The selected diets and categories travel only in the request. The local upsert stores the
    /// `recipe` object exactly as passed in.
    /// </summary>
    public async Task<string?> CreateRecipeAsync(RecipeHashItem recipe, DietType[] dietsSelected, FoodCategoryType[] categoriesSelected)
    {
        var timestamp = DateTime.UtcNow.ToUnixTimestamp();
        var recipeRequest = new RecipeRequest
        {
            Id = recipe.Id,
            Instructions = recipe.Instructions,
            Name = recipe.Name,
            ServingsInRecipe = recipe.ServingsInRecipe,
            Foods = recipe.Foods,
            DietTypes = dietsSelected,
            CategoryTypes = categoriesSelected,
            Timestamp = timestamp,
        };

        var result = await _httpClientHelper.PostAsync(recipeRequest, "api/syncrecipes");
        if (result == null)
        {
            await _localTimestampService.SetTimestampAsync(TimestampType.Recipes, timestamp);
            await _syncDatabase.UpsertItemAsync<RecipeHashItem>(recipe.Id, TimestampType.Recipes, recipe);
        }

        return result;
    }

    public async Task UpdateRecipeAsync(RecipeViewItem recipe)
    {
        // The view item is converted first so the request carries the database-model form of the
        // foods and instructions.
        var recipeDetail = recipe.ToDatabaseModel();
        var timestamp = DateTime.UtcNow.ToUnixTimestamp();
        var recipeRequest = new RecipeRequest
        {
            Id = recipeDetail.Id,
            Instructions = recipeDetail.Instructions,
            Name = recipeDetail.Name,
            ServingsInRecipe = recipeDetail.ServingsInRecipe,
            Foods = recipeDetail.Foods,
            Timestamp = timestamp
        };

        // The post result is not inspected, and nothing is written locally here. The local recipe
        // is refreshed only through the resync started below.
        await _httpClientHelper.PostAsync(recipeRequest, "api/syncupdaterecipes");

        // `Initialize()` is not awaited. The running task is stored so the next read method awaits
        // it, and that read sees the server's updated data.
        _mauiMessenger.TimestampTask = _dataSyncService.Initialize();
    }

    public async Task<string[]> UpdateSavedRecipeAsync(RecipeViewItem recipe)
    {
        var recipeDetail = recipe.ToDatabaseModel();
        var savedRequest = new SavedRecipeUpdate
        {
            Foods = recipeDetail.Foods,
            Id = recipeDetail.Id,
            Instructions = recipeDetail.Instructions,
            ServingsInRecipe = recipeDetail.ServingsInRecipe,
        };

        // The string array from the server is passed back unchanged after the resync is started.
        var result = await _httpClientHelper.PostAsync<SavedRecipeUpdate, string[]>(savedRequest, "api/syncsavedrecipes/update");

        _mauiMessenger.TimestampTask = _dataSyncService.Initialize();

        return result;
    }

    public async Task SaveNewRecipeAsync(string id, string username)
    {
        var timestamp = DateTime.UtcNow.ToUnixTimestamp();
        var savedRequest = new SavedRecipeRequest
        {
            Id = id,
            Username = username,
            Timestamp = timestamp
        };

        // The server returns the saved recipe. A non-null result is stored under the caller's
        // `id`, not the returned object's Id, together with the request timestamp.
        var savedRecipe = await _httpClientHelper.PostAsync<SavedRecipeRequest, RecipeHashItem>(savedRequest, "api/syncsavedrecipes/new");
        if (savedRecipe != null)
        {
            await _localTimestampService.SetTimestampAsync(TimestampType.Recipes, timestamp);
            await _syncDatabase.UpsertItemAsync<RecipeHashItem>(id, TimestampType.Recipes, savedRecipe);
        }
    }

    public async Task<IReadOnlyList<RecipeViewItem>> GetDetailedRecipes()
    {
        var timestampAndVersion = await _mauiMessenger.TimestampTask;
        await _dataSyncService.InitializeRecipes(timestampAndVersion);

        // All recipes stored under the Recipes type are read. Each is converted to a detail item
        // and then wrapped as a view item.
        var recipes = await _syncDatabase.GetItemsAsync<RecipeHashItem>(TimestampType.Recipes);

        return recipes.Select(r => {
            return RecipeViewItem.Create(r.ToDetailItem());
            }).ToArray();
    }

    public async Task<IReadOnlyList<RecipeOverviewItem>> GetOverviewRecipes()
    {
        var timestampAndVersion = await _mauiMessenger.TimestampTask;
        await _dataSyncService.InitializeRecipes(timestampAndVersion);

        // Same local source as `GetDetailedRecipes`, but each item is projected straight to an
        // overview item.
        var recipes = await _syncDatabase.GetItemsAsync<RecipeHashItem>(TimestampType.Recipes);

        return recipes.Select(r => {
            return r.ToOverviewItem();
            }).ToArray();
    }

    public async Task<RecipeViewItem?> GetRecipeAsync(string id)
    {
        var timestampAndVersion = await _mauiMessenger.TimestampTask;
        await _dataSyncService.InitializeRecipes(timestampAndVersion);

        // Looks the recipe up by id alone after the recipes are initialized. A missing entry
        // yields null rather than an empty view item.
        var recipe = await _syncDatabase.GetItemAsync<RecipeHashItem>(id);
        return recipe is not null ? RecipeViewItem.Create(recipe.ToDetailItem()) : null;
    }

    public async Task<IReadOnlyList<string>?> DeleteRecipeAsync(string id)
    {
        var timestamp = DateTime.UtcNow.ToUnixTimestamp();
        var response = await _httpClientHelper.HttpClient.DeleteAsync($"api/syncrecipes/{id}/{timestamp}");
        // The response body is read whatever the status code and parsed as a list of plan names.
        var planNamesJson = await response.Content.ReadAsStringAsync();

        var planNames = JsonConvert.DeserializeObject<IReadOnlyList<string>>(planNamesJson);

        // A null or empty list removes the local recipe and records the timestamp. For example, a
        // body of "[]" deletes it, while a body holding one name leaves the local recipe and
        // timestamp untouched and returns that name to the caller.
        if (planNames is null || planNames?.Count == 0)
        {
            await _syncDatabase.DeleteItemAsync(id);
            await _localTimestampService.SetTimestampAsync(TimestampType.Recipes, timestamp);
        }

        return planNames;

    }

    public async Task DeleteRecipeFromPlansAsync(string id)
    {
        var timestamp = DateTime.UtcNow.ToUnixTimestamp();
        // The response is not examined. The full resync started next is what brings the local
        // plans in line with the server.
        var response = await _httpClientHelper.HttpClient.DeleteAsync($"api/syncrecipes/{id}/plans/{timestamp}");

        _mauiMessenger.TimestampTask = _dataSyncService.Initialize();
    }

    #endregion Recipes

    #region Plans

    public async Task<string?> CreateDayMealPlan(DayMealPlanViewItem dayMealPlan)
    {
        var timestamp = DateTime.UtcNow.ToUnixTimestamp();
        // The view item is converted to its database model for the request. The local copy is
        // stored separately as the hash model under the Templates type.
        var planDetail = dayMealPlan.ToDatabaseModel();
        var request = new PlanRequest
        {
            Id = planDetail.Id,
            Name = planDetail.Name,
            Meals = planDetail.Meals,
            PublishDate = planDetail.PublishDate,
            Timestamp = timestamp,
        };

        var result = await _httpClientHelper.PostAsync(request, "api/syncplans");
        // Same null-means-success rule as the other create methods. The Templates timestamp and
        // the stored plan change only when the server reports no error.
        if (result == null)
        {
            await _localTimestampService.SetTimestampAsync(TimestampType.Templates, timestamp);
            await _syncDatabase.UpsertItemAsync<PlanHashItem>(dayMealPlan.Id, TimestampType.Templates, dayMealPlan.ToHashModel());
        }

        return result;
    }

    public async Task FavoriteDayMealPlanAsync(string id, string username)
    {
        var timestamp = DateTime.UtcNow.ToUnixTimestamp();
        var request = new SavedPlanRequest
        {
            Id = id,
            Username = username,
            Timestamp = timestamp
        };

        // This is stored globally in the Plan table as well, so it will be downloaded during the normal data initialization.
        await _httpClientHelper.PostAsync<SavedPlanRequest, PlanHashItem>(request, "api/syncsavedplans");

        // A full resync is started instead of a local write, so the favorited plan appears in the
        // next read of templates.
        _mauiMessenger.TimestampTask = _dataSyncService.Initialize();
    }

    public async Task UpdateFavoritedDayMealPlanAsync(DayMealPlanViewItem request)
    {
        var timestamp = DateTime.UtcNow.ToUnixTimestamp();
        var planDetail = request.ToDatabaseModel();
        var updateRequest = new SavedPlanUpdate
        {
            Id = planDetail.Id,
            Meals = planDetail.Meals,
            Timestamp = timestamp
        };

        // The post result is not checked. The Templates timestamp and the local hash model are
        // written even if the server rejects the update.
        await _httpClientHelper.PostAsync(updateRequest, "api/syncsavedplansupdate");
        await _localTimestampService.SetTimestampAsync(TimestampType.Templates, timestamp);
        await _syncDatabase.UpsertItemAsync(request.Id, TimestampType.Templates, request.ToHashModel());
    }

    public async Task<IReadOnlyList<PlanOverviewItem>> GetOverviewPlans()
    {
        var timestampAndVersion = await _mauiMessenger.TimestampTask;
        await _dataSyncService.InitializeTemplates(timestampAndVersion);

        // Reads every plan stored under Templates after initialization and maps each to an
        // overview item.
        var plans = await _syncDatabase.GetItemsAsync<PlanHashItem>(TimestampType.Templates);

        return plans.Select(d =>
        {
            return d.ToOverviewItem();
        }).ToArray();
    }

    public async Task<IReadOnlyList<DayMealPlanViewItem>> GetDetailedPlans()
    {
        var timestampAndVersion = await _mauiMessenger.TimestampTask;
        await _dataSyncService.InitializeTemplates(timestampAndVersion);

        // Each stored hash item is expanded to a detail item and then wrapped as a view item.
        var plans = await _syncDatabase.GetItemsAsync<PlanHashItem>(TimestampType.Templates);

        return plans.Select(p =>
        {
            return DayMealPlanViewItem.Create(p.ToDetailItem());
        }).ToArray();
    }

    public async Task<DayMealPlanViewItem?> GetDayMealPlanAsync(string id)
    {
        var timestampAndVersion = await _mauiMessenger.TimestampTask;
        await _dataSyncService.InitializeTemplates(timestampAndVersion);

        // The lookup is by id only. A missing plan returns null.
        var detailedPlan = await _syncDatabase.GetItemAsync<PlanHashItem>(id);
        return detailedPlan is not null ? DayMealPlanViewItem.Create(detailedPlan.ToDetailItem()) : null;
    }

    public async Task DeleteDayMealPlan(string id)
    {
        var timestamp = DateTime.UtcNow.ToUnixTimestamp();
        // Only a success status updates the Templates timestamp and removes the local plan.
        var response = await _httpClientHelper.HttpClient.DeleteAsync($"api/syncplans/{id}/{timestamp}");
        if (response.IsSuccessStatusCode)
        {
            await _localTimestampService.SetTimestampAsync(TimestampType.Templates, timestamp);
            await _syncDatabase.DeleteItemAsync(id);
        }
    }

    #endregion Plans

    #region Log Goals

    /// <summary>
    /// Method saves the nutrition goals for the user to the local db
    /// and then calls the API to set them
    /// </summary>
    /// <param name="logGoals">nutrition goals information</param>
    /// <returns></returns>
    public async Task SetLogGoalsAsync(LogGoals logGoals)
    {
        // The goals are cached locally first, then the timestamp is recorded, then the server is
        // called. A failed post still leaves the new local values and timestamp in place.
        await SaveLogGoalsToLocalAsync(logGoals);
        
        var timestamp = DateTime.UtcNow.ToUnixTimestamp();
        await _localTimestampService.SetTimestampAsync(TimestampType.LogGoals, timestamp);
        var request = new LogGoalsRequest
        {
            Timestamp = timestamp,
            LookUp = logGoals.LookUp 
        };
        await _httpClientHelper.PostAsync(request, "api/syncloggoals");
    }

    /// <summary>
    /// Method returns cached nutrition target, but checks first if there are any new values
    /// if none, it looks up the cached ones
    /// </summary>
    /// <returns></returns>
    public async Task<LogGoals?> GetLogGoalsAsync()
    {
        // Initializing log goals may replace the cached entry with newer server values before it
        // is read back.
        var timestampAndVersion = await _mauiMessenger.TimestampTask;
        await _dataSyncService.InitializeLogGoals(timestampAndVersion);

        return await GetLogGoalsFromLocalAsync();
    }

    public async Task<LogGoals?> GetReadOnlyLogGoalsAsync(string username)
    {
        var endpoint = "api/readonly/" + username;
        // A null response becomes a new `LogGoals`. An empty lookup is then filled with
        // `NutrientDailyValue.DefaultGoalsLookUp`, so callers receive the defaults when the user
        // has no goals set.
        var logGoals = await _httpClientHelper.GetAsync<LogGoals?>(endpoint + "/loggoals");
        logGoals ??= new LogGoals();
        if (logGoals.LookUp.Count == 0)
        {
            logGoals.LookUp = NutrientDailyValue.DefaultGoalsLookUp;
        }

        return logGoals;
    }

    #endregion Log Goals

    #region Logging

    public async Task<TimestampAndVersion?> GetTimestampAndVersionAsync()
    {
        return await _httpClientHelper.GetAsync<TimestampAndVersion?>("api/versionandtimestamps");
    }

    public async Task<DayMealPlanViewItem?> GetLogPlanAsync(DateTime date)
    {
        // The key built from the date is used both for the local lookup and as the server path
        // segment. `IsLogInLocalDatabase` parses it back as month, day and year joined by
        // underscores.
        var logKey = date.CreateKey();

        var timestampAndVersion = await _mauiMessenger.TimestampTask;
        await _dataSyncService.InitializeLogs(timestampAndVersion);
        // The date filter marks the earliest log date kept locally. It is read after log
        // initialization so it reflects that sync.
        var dateFilter = await _localTimestampService.GetLogDateFilterAsync();

        // A key whose date is on or after the filter is read from `_logsDatabase`. An older date,
        // or a key that fails to parse, is fetched from the server by the same key.
        var response = IsLogInLocalDatabase(logKey, dateFilter) ? await _logsDatabase.GetItemAsync(logKey) : await _httpClientHelper.GetAsync<PlanDetailItem?>("api/logplans/" + logKey);
        if (response == null)
        {
            return null;
        }

        return DayMealPlanViewItem.Create(response);
    }

    /// <summary>
    /// The caller supplies the timestamp. Nothing is stored locally here, so the local log copy
    /// depends on the later log sync.
    /// </summary>
    public async Task CreateLogPlan(long timestamp, DayMealPlanViewItem dayMealPlan)
    {
        // Meals are converted one by one to their database models for the request.
        var request = new LogRequest
        {
            Id = dayMealPlan.Id,
            Name = dayMealPlan.Name,
            Timestamp = timestamp,
            Meals = dayMealPlan.Meals.Select(m => m.ToDatabaseModel()).ToArray()
        };
        await _httpClientHelper.PostAsync(request, "api/synclogplan");
    }

    public async Task<DayMealPlanViewItem?> GetReadOnlyLogPlanAsync(DateTime date, string username)
    {
        var dateKey = date.CreateKey();

        var endpoint = "api/readonly/" + username;
        // Read-only logs of another user come straight from the server, bypassing every local
        // store.
        var response = await _httpClientHelper.GetAsync<PlanDetailItem?>(endpoint + "/logplans/" + dateKey);
        return response is not null ? DayMealPlanViewItem.Create(response) : null;
    }

    public async Task<LogPermissions?> GetLogUserPermissionsAsync()
    {
        // All four permission calls use GET, including the share and remove operations. Each
        // returns the permissions the server sends back.
        return await _httpClientHelper.GetAsync<LogPermissions>("api/logplanspermissions");
    }

    public async Task<LogPermissions?> ShareLogUserPermissionsAsync(string usernameToShareWith)
    {
        // The user name is appended directly to the path.
        return await _httpClientHelper.GetAsync<LogPermissions>("api/logplanssharepermissions/" + usernameToShareWith);
    }

    public async Task<LogPermissions?> RemoveGrantedLogPermissionsAsync(string usernameToRemove)
    {
        return await _httpClientHelper.GetAsync<LogPermissions>("api/logplansremovepermissions/" + usernameToRemove);
    }

    public async Task<LogPermissions?> RemoveMyLogPermissionsAsync(string usernameToRemove)
    {
        return await _httpClientHelper.GetAsync<LogPermissions>("api/logplansremovemypermissions/" + usernameToRemove);
    }

    #endregion Logging

    #region Grocery Lists

    public async Task<IReadOnlyList<GroceryListOverviewItem>> GetOverviewGroceryLists()
    {
        var timestampAndVersion = await _mauiMessenger.TimestampTask;
        await _dataSyncService.InitializeGroceries(timestampAndVersion);

        // The overview keeps only Id and Name from each stored grocery list.
        var groceryLists = await _syncDatabase.GetItemsAsync<GroceryList>(TimestampType.Groceries);

        return groceryLists.Select(d =>
        {
            return new GroceryListOverviewItem
            {
                Id = d.Id,
                Name = d.Name,
            };
        }).ToArray();
    }

    public async Task<string?> CreateGroceryList(GroceryList groceryList)
    {
        var timestamp = DateTime.UtcNow.ToUnixTimestamp();
        var request = new GroceryListRequest
        {
            GroceryList = groceryList,
            Timestamp = timestamp
        };

        // A null result counts as success, and only then are the Groceries timestamp and the local
        // list written.
        var result = await _httpClientHelper.PostAsync(request, "api/syncgroceries");
        if (result == null)
        {
            await _localTimestampService.SetTimestampAsync(TimestampType.Groceries, timestamp);
            await _syncDatabase.UpsertItemAsync(groceryList.Id, TimestampType.Groceries, groceryList);
        }

        return result;
    }

    public async Task<bool> SaveGroceryList(string username, string id)
    {
        var timestamp = DateTime.UtcNow.ToUnixTimestamp();
        var request = new SavedGroceryRequest
        {
            Id = id,
            Username = username,
            Timestamp = timestamp
        };
        var savedGroceryList = await _httpClientHelper.PostAsync<SavedGroceryRequest, GroceryList>(request, "api/savegroceries");
        // A null response returns false and leaves local data unchanged. Otherwise the returned
        // list is stored under the caller's `id` and the method returns true.
        if (savedGroceryList == null)
        {
            return false;
        }

        await _localTimestampService.SetTimestampAsync(TimestampType.Groceries, timestamp);
        await _syncDatabase.UpsertItemAsync(id, TimestampType.Groceries, savedGroceryList);
        return true;

    }

    public async Task<GroceryList?> GetGroceryListAsync(string id)
    {
        var timestampAndVersion = await _mauiMessenger.TimestampTask;
        await _dataSyncService.InitializeGroceries(timestampAndVersion);

        var groceryList = await _syncDatabase.GetItemAsync<GroceryList>(id);
        // A missing list yields a new empty `GroceryList`, so callers never receive null from this
        // method.
        return groceryList ?? new GroceryList();
    }

    public async Task DeleteGroceryList(string id)
    {
        var timestamp = DateTime.UtcNow.ToUnixTimestamp();
        // Only a success status updates the Groceries timestamp and removes the local list.
        var response = await _httpClientHelper.HttpClient.DeleteAsync($"api/syncgroceries/{id}/{timestamp}");
        if (response.IsSuccessStatusCode)
        {
            await _localTimestampService.SetTimestampAsync(TimestampType.Groceries, timestamp);
            await _syncDatabase.DeleteItemAsync(id);
        }
    }

    #endregion Grocery Lists

    #region Delete User

    public async Task DeleteUserAsync()
    {
        // Account deletion is requested with a GET to the delete endpoint, and the result is not
        // examined.
        await _httpClientHelper.GetAsync(DeleteUserEndpoint);
    }

    #endregion Delete User

    #region Profile

    public async Task<ProfileResponse?> GetProfileInfoAsync(string username)
    {
        var response = await _httpClientHelper.GetAsync<ProfileResponse>(ProfileEndpoint + "/" + username);
        // A null response becomes an empty `ProfileResponse`, so in practice callers get a
        // non-null value despite the nullable return type.
        return response ?? new ProfileResponse();
    }

    public async Task<RecipeViewItem?> GetProfileRecipeAsync(string username, string recipeId)
    {
        // The profile recipe and plan paths nest the item id under the user name, below the
        // profile endpoint.
        var endpoint = $"{ProfileEndpoint}/{username}/recipe/{recipeId}";
        var response = await _httpClientHelper.GetAsync<RecipeDetailItem?>(endpoint);
        return response is not null ? RecipeViewItem.Create(response) : null;
    }

    public async Task<DayMealPlanViewItem?> GetProfilePlanAsync(string username, string planId)
    {
        var endpoint = $"{ProfileEndpoint}/{username}/plan/{planId}";
        var response = await _httpClientHelper.GetAsync<PlanDetailItem?>(endpoint);
        return response is not null ? DayMealPlanViewItem.Create(response) : null;
    }

    #endregion Profile

    #region Analytics

    public async Task UpdateAnalyticsAsync(Dictionary<string, TimeSpan> analytics)
    {
        // Sends the map of names to time spans as the request body. No response is read.
        await _httpClientHelper.PostAsync<Dictionary<string, TimeSpan>>(analytics, "api/analytics");
    }

    #endregion Analytics

    #region Local Storage

    private bool IsLogInLocalDatabase(string dateString, DateTime dateFilter)
    {
        // Parsing uses the invariant culture and the exact underscore format, so a key in any
        // other shape returns false and sends the lookup to the server.
        if (DateTime.TryParseExact(dateString, "M_d_yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsedDate))
        {
            // The comparison is inclusive: a log dated exactly on the filter date counts as local.
            return parsedDate >= dateFilter;
        }
        return false;
    }

    private async Task SaveLogGoalsToLocalAsync(LogGoals logGoals)
    {
        var serializedGoals = JsonConvert.SerializeObject(logGoals);
        // Goals are stored as one JSON string under a single fixed key, so each save replaces the
        // previous entry.
        var item = new CacheItem { Key = "LogGoalsObject", Value = serializedGoals };
        await _cacheItemDatabase.UpsertItemAsync(item);
    }

    private async Task<LogGoals?> GetLogGoalsFromLocalAsync()
    {
        // Reads the entry written by `SaveLogGoalsToLocalAsync` under the same key and
        // deserializes its JSON back into `LogGoals`.
        var item = await _cacheItemDatabase.GetItemAsync("LogGoalsObject");
        var logGoals = JsonConvert.DeserializeObject<LogGoals>(item.Value);
        return logGoals;
    }

    #endregion Local Storage
}
