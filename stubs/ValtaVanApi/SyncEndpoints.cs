// Stand-in for ValtaVan's backend server: the collections the app syncs (foods, food history, recipes,
// templates, logs, log goals, grocery lists). Each write stores the client's timestamp as the collection's
// timestamp; the app downloads a collection again when api/versionandtimestamps reports a newer one.
using System.Globalization;
using System.Security.Claims;
using ValtaVan.Models.Extensions;
using ValtaVan.Models.Food;
using ValtaVan.Models.GroceryList;
using ValtaVan.Models.Logging;
using ValtaVan.Models.Plan;
using ValtaVan.Models.Recipe;
using ValtaVan.Models.SavedPlan;
using ValtaVan.Models.SavedRecipe;
using ValtaVan.Models.Version;

namespace ValtaVan.Api;

public static class SyncEndpoints
{
    private const string Unreadable = "The request could not be read.";

    public static void Map(RouteGroupBuilder api, IConfiguration config)
    {
        // Read on each request: a release changes them while the app runs (appsettings.json is reloaded on change).
        RemoteVersionResponse Versions(string kind) => new RemoteVersionResponse
        {
            AndroidVersion = Version(config, kind + "Android", PlatformType.Android),
            IosVersion = Version(config, kind + "Ios", PlatformType.iOS)
        };

        api.MapGet("versionandtimestamps", (ClaimsPrincipal user, Store store) => store.Use(user, data =>
        {
            var required = Versions("Required");
            data.Timestamps.AndroidVersion = required.AndroidVersion;
            data.Timestamps.IosVersion = required.IosVersion;
            return Http.Json(data.Timestamps);
        }));

        api.MapGet("remoteversion", () => Http.Json(Versions("Latest"))).AllowAnonymous();

        api.MapPost("log/error", async (HttpRequest request) =>
        {
            var info = await request.ReadJsonAsync<LogInfo>();
            Console.WriteLine($"App error: {info?.Message}");
            return Results.Ok();
        }).AllowAnonymous();

        MapFoods(api);
        MapRecipes(api);
        MapPlans(api);
        MapLogs(api);
        MapGroceries(api);
    }

    // The client's timestamp, or now when it sent none.
    public static long Stamp(long timestamp)
    {
        return timestamp > 0 ? timestamp : DateTime.UtcNow.ToUnixTimestamp();
    }

    private static void MapFoods(RouteGroupBuilder api)
    {
        api.MapGet("ingredients", (ClaimsPrincipal user, Store store) =>
            store.Use(user, data => Http.Json(data.Foods.Values.ToArray())));

        api.MapPost("syncnewingredients", async (HttpRequest request, ClaimsPrincipal user, Store store) =>
        {
            var body = await request.ReadJsonAsync<FoodRequest>();
            var food = body?.FoodDetailItem;
            if (food == null) return Http.Fail(Unreadable);
            if (string.IsNullOrWhiteSpace(food.Name)) return Http.Fail("A food needs a name.");

            return store.Use(user, data =>
            {
                data.Foods[food.Id] = food;
                data.Timestamps.FoodsTimestamp = Stamp(body!.Timestamp);
                return Results.Ok();
            });
        });

        api.MapPost("syncingredients", async (HttpRequest request, ClaimsPrincipal user, Store store) =>
        {
            var body = await request.ReadJsonAsync<FoodRequest>();
            var food = body?.FoodDetailItem;
            if (food == null) return Http.Fail(Unreadable);
            if (string.IsNullOrWhiteSpace(food.Name)) return Http.Fail("A food needs a name.");

            return store.Use(user, data =>
            {
                if (!data.Foods.ContainsKey(food.Id)) return Http.Fail("This food no longer exists.");

                data.Foods[food.Id] = food;
                data.Timestamps.FoodsTimestamp = Stamp(body!.Timestamp);
                return Results.Ok();
            });
        });

        api.MapDelete("syncingredients/{id}/{diff:long}", (string id, long diff, ClaimsPrincipal user, Store store) => store.Use(user, data =>
        {
            data.Foods.Remove(id);
            data.Timestamps.FoodsTimestamp = Stamp(diff);
            return Results.Ok();
        }));

        api.MapGet("foodhistory", (ClaimsPrincipal user, Store store) =>
            store.Use(user, data => Http.Json(data.FoodHistory)));

        api.MapPost("foodhistory", async (HttpRequest request, ClaimsPrincipal user, Store store) =>
        {
            var body = await request.ReadJsonAsync<FoodHistoryRequest>();
            if (body == null) return Http.Fail(Unreadable);

            return store.Use(user, data =>
            {
                data.FoodHistory = body.FoodHistory ?? new List<FoodDetailItem>();
                data.Timestamps.FoodHistoryTimestamp = Stamp(body.Timestamp);
                return Results.Ok();
            });
        });
    }

    private static void MapRecipes(RouteGroupBuilder api)
    {
        api.MapGet("detailed/recipes", (ClaimsPrincipal user, Store store) =>
            store.Use(user, data => Http.Json(data.Recipes.Values.ToArray())));

        // Publishes a new recipe (or publishes it again) to the author's and the tag feeds.
        api.MapPost("syncrecipes", async (HttpRequest request, ClaimsPrincipal user, Store store) =>
        {
            var body = await request.ReadJsonAsync<RecipeRequest>();
            var error = CheckRecipe(body?.Id, body?.Name, body?.ServingsInRecipe ?? 0);
            if (error != null) return Http.Fail(error);

            return store.Use(user, data =>
            {
                var recipe = Nutrition.WithNutrients(new RecipeHashItem
                {
                    Id = body!.Id, Name = body.Name, Instructions = body.Instructions, ServingsInRecipe = body.ServingsInRecipe,
                    Foods = body.Foods ?? [], DietTypes = body.DietTypes ?? [], FoodTypes = body.CategoryTypes ?? [],
                    Author = data.Username, PublishDate = data.Recipes.GetValueOrDefault(body.Id!)?.PublishDate ?? DateTime.UtcNow
                });
                data.Recipes[recipe.Id!] = recipe;
                data.Timestamps.RecipesTimestamp = Stamp(body.Timestamp);
                store.PublishRecipe(recipe);
                return Results.Ok();
            });
        });

        api.MapPost("syncupdaterecipes", async (HttpRequest request, ClaimsPrincipal user, Store store) =>
        {
            var body = await request.ReadJsonAsync<RecipeRequest>();
            var error = CheckRecipe(body?.Id, body?.Name, body?.ServingsInRecipe ?? 0);
            if (error != null) return Http.Fail(error);

            return store.Use(user, data =>
            {
                if (!data.Recipes.TryGetValue(body!.Id!, out var recipe)) return Results.NotFound();

                recipe.Name = body.Name;
                recipe.Instructions = body.Instructions;
                recipe.ServingsInRecipe = body.ServingsInRecipe;
                recipe.Foods = body.Foods ?? [];
                Nutrition.WithNutrients(recipe);
                data.Timestamps.RecipesTimestamp = Stamp(body.Timestamp);
                if (!recipe.IsFavorited)
                {
                    store.UpdateRecipeActivity(recipe);
                }

                return Results.Ok();
            });
        });

        // Saves someone's recipe into mine, under its own id so that its picture still shows.
        api.MapPost("syncsavedrecipes/new", async (HttpRequest request, ClaimsPrincipal user, Store store) =>
        {
            var body = await request.ReadJsonAsync<SavedRecipeRequest>();
            var author = body?.Username?.ToLowerInvariant();
            if (body?.Id == null || author == null) return Http.Fail(Unreadable);

            return store.Use(user, data =>
            {
                if (author == data.Username) return Http.Fail("This recipe is already yours.");
                if (store.Data.GetValueOrDefault(author)?.Recipes.GetValueOrDefault(body.Id) is not { } original) return Results.NotFound();

                var recipe = Http.Clone(original);
                recipe.IsFavorited = true;
                recipe.Author = original.Author ?? author;
                recipe.EditedBy = null;
                data.Recipes[recipe.Id!] = recipe;
                data.Timestamps.RecipesTimestamp = Stamp(body.Timestamp);
                return Http.Json(recipe);
            });
        });

        // Answers the names of my templates that use the recipe.
        api.MapPost("syncsavedrecipes/update", async (HttpRequest request, ClaimsPrincipal user, Store store) =>
        {
            var body = await request.ReadJsonAsync<SavedRecipeUpdate>();
            if (body == null) return Http.Fail(Unreadable);

            return store.Use(user, data =>
            {
                if (!data.Recipes.TryGetValue(body.Id, out var recipe)) return Results.NotFound();

                recipe.Foods = body.Foods ?? [];
                recipe.Instructions = body.Instructions;
                recipe.ServingsInRecipe = Math.Max(1, body.ServingsInRecipe);
                recipe.EditedBy = data.Username;
                Nutrition.WithNutrients(recipe);
                data.Timestamps.RecipesTimestamp = Stamp(body.Timestamp);
                return Http.Json(PlansUsing(data, body.Id).Select(p => p.Name ?? "").ToArray());
            });
        });

        // Deletes the recipe unless a template of mine uses it; then answers those templates' names instead.
        api.MapDelete("syncrecipes/{id}/{diff:long}", (string id, long diff, ClaimsPrincipal user, Store store) => store.Use(user, data =>
        {
            var planNames = PlansUsing(data, id).Select(p => p.Name ?? "").ToArray();
            if (planNames.Length == 0)
            {
                DeleteRecipe(store, data, id, diff);
            }

            return Http.Json(planNames);
        }));

        api.MapDelete("syncrecipes/{id}/plans/{diff:long}", (string id, long diff, ClaimsPrincipal user, Store store) => store.Use(user, data =>
        {
            var plans = PlansUsing(data, id).ToArray();
            foreach (var plan in plans)
            {
                plan.Meals = plan.Meals!.Select(m => new MealDetailItem
                {
                    Id = m.Id, Name = m.Name, Foods = m.Foods, Recipes = m.Recipes!.Where(r => r.Recipe!.Id != id).ToArray()
                }).ToArray();
                Nutrition.WithNutrients(plan);
            }

            if (plans.Length > 0)
            {
                data.Timestamps.TemplatesTimestamp = Stamp(diff);
            }

            DeleteRecipe(store, data, id, diff);
            return Results.Ok();
        }));
    }

    private static void MapPlans(RouteGroupBuilder api)
    {
        api.MapGet("detailed/plans", (ClaimsPrincipal user, Store store) =>
            store.Use(user, data => Http.Json(data.Plans.Values.ToArray())));

        api.MapPost("syncplans", async (HttpRequest request, ClaimsPrincipal user, Store store) =>
        {
            var body = await request.ReadJsonAsync<PlanRequest>();
            if (body?.Id == null) return Http.Fail(Unreadable);
            if (string.IsNullOrWhiteSpace(body.Name)) return Http.Fail("A template needs a name.");

            return store.Use(user, data =>
            {
                var old = data.Plans.GetValueOrDefault(body.Id);
                data.Plans[body.Id] = Nutrition.WithNutrients(new PlanHashItem
                {
                    Id = body.Id, Name = body.Name, PublishDate = body.PublishDate, Meals = body.Meals,
                    Author = old?.Author ?? data.Username, EditedBy = old?.EditedBy, IsFavorited = old?.IsFavorited ?? false
                });
                data.Timestamps.TemplatesTimestamp = Stamp(body.Timestamp);
                return Results.Ok();
            });
        });

        // Saves someone's template into mine, under its own id.
        api.MapPost("syncsavedplans", async (HttpRequest request, ClaimsPrincipal user, Store store) =>
        {
            var body = await request.ReadJsonAsync<SavedPlanRequest>();
            var author = body?.Username?.ToLowerInvariant();
            if (body?.Id == null || author == null) return Http.Fail(Unreadable);

            return store.Use(user, data =>
            {
                if (author == data.Username) return Http.Fail("This template is already yours.");
                if (store.Data.GetValueOrDefault(author)?.Plans.GetValueOrDefault(body.Id) is not { } original) return Results.NotFound();

                var plan = Http.Clone(original);
                plan.IsFavorited = true;
                plan.Author = original.Author ?? author;
                plan.EditedBy = null;
                data.Plans[plan.Id!] = plan;
                data.Timestamps.TemplatesTimestamp = Stamp(body.Timestamp);
                return Http.Json(plan);
            });
        });

        api.MapPost("syncsavedplansupdate", async (HttpRequest request, ClaimsPrincipal user, Store store) =>
        {
            var body = await request.ReadJsonAsync<SavedPlanUpdate>();
            if (body == null) return Http.Fail(Unreadable);

            return store.Use(user, data =>
            {
                if (!data.Plans.TryGetValue(body.Id, out var plan)) return Results.NotFound();

                plan.Meals = body.Meals;
                plan.EditedBy = data.Username;
                Nutrition.WithNutrients(plan);
                data.Timestamps.TemplatesTimestamp = Stamp(body.Timestamp);
                return Results.Ok();
            });
        });

        api.MapDelete("syncplans/{id}/{diff:long}", (string id, long diff, ClaimsPrincipal user, Store store) => store.Use(user, data =>
        {
            data.Plans.Remove(id);
            data.Timestamps.TemplatesTimestamp = Stamp(diff);
            return Results.Ok();
        }));
    }

    private static void MapLogs(RouteGroupBuilder api)
    {
        // The last 60 days; the app asks for older days one by one.
        api.MapGet("logplans", (ClaimsPrincipal user, Store store) => store.Use(user, data =>
        {
            var dateFilter = DateTime.UtcNow.Date.AddDays(-60);
            var logs = data.Logs.Values.Where(l => ParseKey(l.Id) >= dateFilter).ToArray();
            return Http.Json(new LogResponse { Logs = logs, DateFilter = dateFilter });
        }));

        api.MapGet("logplans/{key}", (string key, ClaimsPrincipal user, Store store) =>
            store.Use(user, data => data.Logs.TryGetValue(key, out var log) ? Http.Json(log) : Results.NotFound()));

        api.MapPost("synclogplan", async (HttpRequest request, ClaimsPrincipal user, Store store) =>
        {
            var body = await request.ReadJsonAsync<LogRequest>();
            if (body == null) return Http.Fail(Unreadable);
            if (ParseKey(body.Id) == null) return Http.Fail("A log's id is its date as M_d_yyyy.");

            return store.Use(user, data =>
            {
                data.Logs[body.Id] = new PlanDetailItem { Id = body.Id, Name = body.Name, Meals = Nutrition.Clean(body.Meals), Author = data.Username };
                data.Timestamps.LogsTimestamp = Stamp(body.Timestamp);
                return Results.Ok();
            });
        });

        api.MapGet("loggoals", (ClaimsPrincipal user, Store store) =>
            store.Use(user, data => Http.Json(data.Goals)));

        api.MapPost("syncloggoals", async (HttpRequest request, ClaimsPrincipal user, Store store) =>
        {
            var body = await request.ReadJsonAsync<LogGoalsRequest>();
            if (body == null) return Http.Fail(Unreadable);

            return store.Use(user, data =>
            {
                data.Goals = new LogGoals { LookUp = body.LookUp };
                data.Timestamps.LogGoalsTimestamp = Stamp(body.Timestamp);
                return Results.Ok();
            });
        });
    }

    private static void MapGroceries(RouteGroupBuilder api)
    {
        api.MapGet("detailedgroceries", (ClaimsPrincipal user, Store store) =>
            store.Use(user, data => Http.Json(data.Groceries.Values.ToArray())));

        api.MapPost("syncgroceries", async (HttpRequest request, ClaimsPrincipal user, Store store) =>
        {
            var body = await request.ReadJsonAsync<GroceryListRequest>();
            if (body?.GroceryList == null) return Http.Fail(Unreadable);

            return store.Use(user, data =>
            {
                data.Groceries[body.GroceryList.Id] = body.GroceryList;
                data.Timestamps.GroceriesTimestamp = Stamp(body.Timestamp);
                return Results.Ok();
            });
        });

        api.MapDelete("syncgroceries/{id}/{timestamp:long}", (string id, long timestamp, ClaimsPrincipal user, Store store) => store.Use(user, data =>
        {
            data.Groceries.Remove(id);
            store.GroceryShares.RemoveAll(s => s.Sharer == data.Username && s.ListId == id);
            data.Timestamps.GroceriesTimestamp = Stamp(timestamp);
            return Results.Ok();
        }));
    }

    public static DateTime? ParseKey(string? key)
    {
        return DateTime.TryParseExact(key, "M_d_yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : null;
    }

    private static string? CheckRecipe(string? id, string? name, int servings)
    {
        if (id == null) return Unreadable;
        if (string.IsNullOrWhiteSpace(name)) return "A recipe needs a name.";
        return servings < 1 ? "A recipe needs at least one serving." : null;
    }

    private static IEnumerable<PlanHashItem> PlansUsing(UserData data, string recipeId)
    {
        return data.Plans.Values.Where(p => p.Meals!.Any(m => m.Recipes!.Any(r => r.Recipe!.Id == recipeId)));
    }

    private static void DeleteRecipe(Store store, UserData data, string id, long diff)
    {
        if (data.Recipes.Remove(id, out var recipe) && !recipe.IsFavorited)
        {
            store.RemoveActivities(id);
        }

        data.Timestamps.RecipesTimestamp = Stamp(diff);
    }

    private static MauiVersionNumber Version(IConfiguration config, string key, PlatformType platform)
    {
        var parts = (config[$"Versions:{key}"] ?? "1.0").Split('.');
        return new MauiVersionNumber
        {
            Major = int.Parse(parts[0]), Minor = parts.Length > 1 ? int.Parse(parts[1]) : 0, PlatformType = platform
        };
    }
}
