/*
 * Brings local stores up to date with the server at startup. Initialize returns the server's
 * per-category timestamps, or null when no user is signed in. Each Initialize* method then
 * compares one remote timestamp with the stored local one and, when the remote is newer, downloads
 * that category, replaces local data and only afterwards saves the new timestamp. A failure before
 * that last step leaves the old timestamp, so the category is fetched again next time. Food
 * history alone can push local data to the server.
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
using ValtaVan.Models.Plan;
using ValtaVan.Models.Recipe;
using ValtaVan.UILibrary.Authentication;
using ValtaVan.UILibrary.Models.Dictionaries;
using ValtaVan.UILibrary.Services.Interfaces;
using Newtonsoft.Json;
using System.Linq;

namespace ValtaVan.Mobile.Services;


public class DataSyncService : IDataSyncService
{
	private readonly ILocalTimestampService _localTimestampService;
	private readonly LogsDatabase _logsDatabase;
	private readonly SyncDatabase _syncDatabase;
	private readonly IHttpClientHelper _httpClientHelper;
	private readonly CacheItemDatabase _cacheItemDatabase;
	private readonly IAuthService _authService;

	public DataSyncService(
		ILocalTimestampService localTimestampService,
		LogsDatabase logsDatabase,
		SyncDatabase syncDatabase,
		IHttpClientHelper httpClientHelper,
		CacheItemDatabase cacheItemDatabase,
		IAuthService authService)
	{
		_localTimestampService = localTimestampService;
		_logsDatabase = logsDatabase;
		_syncDatabase = syncDatabase;
		_httpClientHelper = httpClientHelper;
		_cacheItemDatabase = cacheItemDatabase;
		_authService = authService;
	}

	/// <summary>
	/// Callers pass the result to the Initialize* methods, each of which returns without work on
	/// null.
	/// </summary>
	public Task<TimestampAndVersion> Initialize()
	{
		return StartUpInitializationTasks();
	}

	public async Task InitializeLogs(TimestampAndVersion remoteTimestamps)
	{
		if (remoteTimestamps == null)
		{
			return;
		}

		var localLogTimestamp = await _localTimestampService.GetTimestampAsync(TimestampType.Logs);
		// Strictly greater: remote 5 against local 3 refetches, while equal values skip the
		// download.
		if (remoteTimestamps.LogsTimestamp > localLogTimestamp)
		{
			var responseModel = await _httpClientHelper.GetAsync<LogResponse>("api/logplans");

			// Existing logs are cleared so server deletions disappear locally; if the upsert then
			// fails, logs stay empty until a later run refetches them.
			await _logsDatabase.DeleteAllAsync();
			await _logsDatabase.UpsertItemsAsync(responseModel.Logs);

			// The server's date filter is stored alongside the logs before the timestamp is
			// advanced.
			await _localTimestampService.SetLogDateFilterAsync(responseModel.DateFilter);
			await _localTimestampService.SetTimestampAsync(TimestampType.Logs, remoteTimestamps.LogsTimestamp);
		}
	}

	public async Task InitializeLogGoals(TimestampAndVersion remoteTimestamps)
	{
		if (remoteTimestamps == null)
		{
			return;
		}

		var localLogGoalTimestamp = await _localTimestampService.GetTimestampAsync(TimestampType.LogGoals);
		if (remoteTimestamps.LogGoalsTimestamp > localLogGoalTimestamp)
		{
			var logGoalsResponse = await _httpClientHelper.GetAsync<LogGoals>("api/loggoals");

			// A null response or an empty lookup falls back to the built-in default goals, so the
			// cache always holds a goals object after this step.
			if (logGoalsResponse == null || logGoalsResponse.LookUp.Count == 0)
			{
				logGoalsResponse = new LogGoals()
				{
					LookUp = NutrientDailyValue.DefaultGoalsLookUp,
				};
			}

			await SaveLogGoalsToLocalAsync(logGoalsResponse);

			await _localTimestampService.SetTimestampAsync(TimestampType.LogGoals, remoteTimestamps.LogGoalsTimestamp);
		}
	}

	public async Task InitializeFoods(TimestampAndVersion remoteTimestamps)
	{
		if (remoteTimestamps == null)
		{
			return;
		}

		var localFoodTimestamp = await _localTimestampService.GetTimestampAsync(TimestampType.Foods);
		if (remoteTimestamps.FoodsTimestamp > localFoodTimestamp)
		{
			var result = await _httpClientHelper.GetJsonAsync("api/ingredients");
			var ingredients = JsonConvert.DeserializeObject<IReadOnlyList<FoodDetailItem>>(result);

			// The dictionary passed below is built after this delete; duplicate Ids make
			// ToDictionary throw, leaving this category empty with its timestamp unchanged.
			await _syncDatabase.DeleteAllAsync(TimestampType.Foods);
			await _syncDatabase.UpsertItemsAsync(TimestampType.Foods, ingredients.ToDictionary(i => i.Id, v => v));
			await _localTimestampService.SetTimestampAsync(TimestampType.Foods, remoteTimestamps.FoodsTimestamp);
		}
	}

	public async Task InitializeTemplates(TimestampAndVersion remoteTimestamps)
	{
		if (remoteTimestamps == null)
		{
			return;
		}

		var localTimestamp = await _localTimestampService.GetTimestampAsync(TimestampType.Templates);
		if (remoteTimestamps.TemplatesTimestamp > localTimestamp)
		{
			var result = await _httpClientHelper.GetJsonAsync("api/detailed/plans");
			var plans = JsonConvert.DeserializeObject<IReadOnlyList<PlanHashItem>>(result);

			// Templates, recipes and groceries follow the same clear, upsert and then stamp order
			// as foods, each in its own sync category.
			await _syncDatabase.DeleteAllAsync(TimestampType.Templates);
			await _syncDatabase.UpsertItemsAsync(TimestampType.Templates, plans.ToDictionary(k => k.Id, v => v));
			await _localTimestampService.SetTimestampAsync(TimestampType.Templates, remoteTimestamps.TemplatesTimestamp);
		}
	}

	public async Task InitializeRecipes(TimestampAndVersion remoteTimestamps)
	{
		if (remoteTimestamps == null)
		{
			return;
		}

		var localTimestamp = await _localTimestampService.GetTimestampAsync(TimestampType.Recipes);
		if (remoteTimestamps.RecipesTimestamp > localTimestamp)
		{
			var result = await _httpClientHelper.GetJsonAsync("api/detailed/recipes");
			var recipes = JsonConvert.DeserializeObject<IReadOnlyList<RecipeHashItem>>(result);

			await _syncDatabase.DeleteAllAsync(TimestampType.Recipes);
			await _syncDatabase.UpsertItemsAsync(TimestampType.Recipes, recipes.ToDictionary(k => k.Id, v => v));

			await _localTimestampService.SetTimestampAsync(TimestampType.Recipes, remoteTimestamps.RecipesTimestamp);
		}
	}

	public async Task InitializeFoodHistory(TimestampAndVersion remoteTimestamps)
	{
		if (remoteTimestamps == null)
		{
			return;
		}

		var localTimestamp = await _localTimestampService.GetTimestampAsync(TimestampType.FoodHistory);
		if (remoteTimestamps.FoodHistoryTimestamp > localTimestamp)
		{
			var result = await _httpClientHelper.GetJsonAsync("api/foodhistory");
			var foodHistoryRemote = JsonConvert.DeserializeObject<List<FoodDetailItem>>(result);

			// Shares the cache key written by SaveFoodHistoryToLocalAsync.
			var localFoodHistory = await _cacheItemDatabase.GetItemAsync("foodhistory");
			var foodHistoryLocal = localFoodHistory is not null ? JsonConvert.DeserializeObject<List<FoodDetailItem>>(localFoodHistory.Value) : new List<FoodDetailItem>();

			long newTimestamp;
			// Remote empty with local non-empty, say 0 against 3 items: the 3 local items go up
			// with the current UTC time, and that time becomes the local timestamp, leaving the
			// cache unchanged. Any other case, including both empty, overwrites the cache with the
			// remote list.
			if (foodHistoryRemote.Count == 0 && foodHistoryLocal.Count > 0)
			{
				newTimestamp = DateTime.UtcNow.ToUnixTimestamp();
				var request = new FoodHistoryRequest()
				{
					FoodHistory = foodHistoryLocal,
					Timestamp = newTimestamp
				};

				await _httpClientHelper.PostAsync(request, "api/foodhistory");
			}
			else
			{
				newTimestamp = remoteTimestamps.FoodHistoryTimestamp;
				await SaveFoodHistoryToLocalAsync(foodHistoryRemote);
			}

			// Stored only after the post or the cache write has finished.
			await _localTimestampService.SetTimestampAsync(TimestampType.FoodHistory, newTimestamp);
		}
	}

	public async Task InitializeGroceries(TimestampAndVersion remoteTimestamps)
	{
		if (remoteTimestamps == null)
		{
			return;
		}

		var localTimestamp = await _localTimestampService.GetTimestampAsync(TimestampType.Groceries);
		if (remoteTimestamps.GroceriesTimestamp > localTimestamp)
		{
			var result = await _httpClientHelper.GetJsonAsync("api/detailedgroceries");
			var groceries = JsonConvert.DeserializeObject<IReadOnlyList<GroceryList>>(result);

			await _syncDatabase.DeleteAllAsync(TimestampType.Groceries);
			await _syncDatabase.UpsertItemsAsync(TimestampType.Groceries, groceries.ToDictionary(k => k.Id, v => v));

			await _localTimestampService.SetTimestampAsync(TimestampType.Groceries, remoteTimestamps.GroceriesTimestamp);
		}
	}

	private async Task<TimestampAndVersion?> StartUpInitializationTasks()
	{
		// When signed out no request is made and the caller gets null.
		var isSignedIn = await _authService.IsSignedInAsync();

		if (!isSignedIn)
		{
			return null;
		}

		// Fetches every category's timestamp in one call; the Initialize* methods read their own
		// fields from it.
		var remoteTimestamps = isSignedIn ? await _httpClientHelper.GetAsync<TimestampAndVersion>("api/versionandtimestamps") : null;

		return remoteTimestamps;
	}

	private async Task SaveLogGoalsToLocalAsync(LogGoals logGoals)
	{
		// Serialized with the global camelCase defaults, so readers of this cache entry must use
		// the same settings.
		var jsonToCache = JsonConvert.SerializeObject(logGoals);
		var cacheItem = new CacheItem
		{
			Key = "LogGoalsObject",
			Value = jsonToCache
		};

		await _cacheItemDatabase.UpsertItemAsync(cacheItem);
	}

	private async Task SaveFoodHistoryToLocalAsync(List<FoodDetailItem> foodHistory)
	{
		// Replaces the whole history entry rather than merging with what was there.
		var cacheItem = new CacheItem
		{
			Key = "foodhistory",
			Value = JsonConvert.SerializeObject(foodHistory)
		};

		await _cacheItemDatabase.UpsertItemAsync(cacheItem);
	}
}
