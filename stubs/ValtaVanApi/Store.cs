// Stand-in for ValtaVan's backend server: the in-memory data behind every endpoint, i.e. the accounts of
// the sign-in service, each user's synced collections, follows, sharing, images and the GetStream feeds.
// Handlers lock the store for the whole of their work.
using System.Security.Cryptography;
using ValtaVan.Models.Extensions;
using ValtaVan.Models.Feed;
using ValtaVan.Models.Food;
using ValtaVan.Models.FoodApi;
using ValtaVan.Models.GroceryList;
using ValtaVan.Models.Hash;
using ValtaVan.Models.Logging;
using ValtaVan.Models.Plan;
using ValtaVan.Models.Recipe;
using ValtaVan.Models.User;

namespace ValtaVan.Api;

public class Account
{
    public required string Username { get; init; }
    public required string FullName { get; set; }
    public required string Email { get; init; }
    public byte[] Salt { get; private set; } = [];
    public byte[] PasswordHash { get; private set; } = [];
    public bool EmailVerified { get; set; }
    public string? VerifyCode { get; set; }
    public string? ResetCode { get; set; }
    public int FailedSignIns { get; set; }
    public DateTime LockedUntil { get; set; }

    public void SetPassword(string password)
    {
        Salt = RandomNumberGenerator.GetBytes(16);
        PasswordHash = Hash(password, Salt);
    }

    public bool HasPassword(string password)
    {
        return CryptographicOperations.FixedTimeEquals(Hash(password, Salt), PasswordHash);
    }

    private static byte[] Hash(string password, byte[] salt)
    {
        return Rfc2898DeriveBytes.Pbkdf2(password, salt, 100_000, HashAlgorithmName.SHA256, 32);
    }
}

// One user's synced collections; Timestamps holds the last change of each (Unix ms).
public class UserData
{
    public UserData(string username)
    {
        Username = username;
        var now = DateTime.UtcNow.ToUnixTimestamp();
        // Above the app's 0 for "never synced", so a new user's first sync downloads everything once.
        Timestamps = new TimestampAndVersion
        {
            LogsTimestamp = now, LogGoalsTimestamp = now, FoodsTimestamp = now, RecipesTimestamp = now,
            TemplatesTimestamp = now, GroceriesTimestamp = now, FoodHistoryTimestamp = now
        };
    }

    public string Username { get; }
    public TimestampAndVersion Timestamps { get; }
    public Dictionary<string, FoodDetailItem> Foods { get; } = new();
    public List<FoodDetailItem> FoodHistory { get; set; } = new();
    public Dictionary<string, RecipeHashItem> Recipes { get; } = new();
    public Dictionary<string, PlanHashItem> Plans { get; } = new();
    public Dictionary<string, PlanDetailItem> Logs { get; } = new();
    public LogGoals Goals { get; set; } = new();
    public Dictionary<string, GroceryList> Groceries { get; } = new();
}

// An activity of a GetStream feed ("user:<name>" or "tag:<tag>").
public class FeedActivity
{
    public string Id { get; } = Store.NextId();
    public required string Actor { get; init; }
    public required string Verb { get; init; }
    public required string Object { get; set; }
    public required string ForeignId { get; init; }
    public DateTime Time { get; } = DateTime.UtcNow;
    public double Calories { get; set; }
    public double Protein { get; set; }
    public double Carbs { get; set; }
    public double Fat { get; set; }
}

// An entry of a user's GetStream notification feed.
public class Notification
{
    public string Id { get; } = Store.NextId();
    public required string Verb { get; init; }
    public required string Actor { get; init; }
    public required string Object { get; init; }
    public string? ForeignId { get; init; }
    public DateTime Time { get; } = DateTime.UtcNow;
    public bool IsSeen { get; set; }
}

public class Store
{
    private static long _sequence;

    public Dictionary<string, Account> Accounts { get; } = new();
    public Dictionary<string, string> RefreshTokens { get; } = new();
    public Dictionary<string, UserResult> Directory { get; } = new();
    public Dictionary<string, UserData> Data { get; } = new();
    public List<(string Follower, string Followed)> Follows { get; } = new();
    public List<(string Owner, string Viewer)> LogGrants { get; } = new();
    public List<(string Sharer, string Recipient, string ListId)> GroceryShares { get; } = new();
    public Dictionary<string, byte[]> Images { get; } = new();
    public Dictionary<string, List<FeedActivity>> Feeds { get; } = new();
    public Dictionary<string, List<Notification>> Notifications { get; } = new();

    // Raised, with the store locked, for each new notification: (recipient, notification).
    public event Action<string, Notification>? Notified;

    // Ids sort in the order they were made, as the feed service's time-based ids do: paging compares them.
    public static string NextId()
    {
        return $"{DateTime.UtcNow.Ticks:x16}-{Interlocked.Increment(ref _sequence):x8}";
    }

    // Runs an action on the signed-in user's data while the store is locked.
    public IResult Use(System.Security.Claims.ClaimsPrincipal user, Func<UserData, IResult> action)
    {
        lock (this)
        {
            return action(DataOf(user.Me()));
        }
    }

    public UserData DataOf(string username)
    {
        if (!Data.TryGetValue(username, out var data))
        {
            Data[username] = data = new UserData(username);
        }

        return data;
    }

    public bool IsActive(string? username)
    {
        lock (this)
        {
            return username != null && Accounts.TryGetValue(username, out var account) && account.EmailVerified;
        }
    }

    public bool Exists(string username)
    {
        return Accounts.TryGetValue(username, out var account) && account.EmailVerified;
    }

    public Account? FindByEmail(string email)
    {
        return Accounts.Values.FirstOrDefault(a => a.Email == email);
    }

    public UserResult ToUserResult(string username)
    {
        return new UserResult
        {
            Username = username,
            FullName = Directory.GetValueOrDefault(username)?.FullName ?? Accounts.GetValueOrDefault(username)?.FullName
        };
    }

    public void Notify(string username, string verb, string actor, string foreignId = "")
    {
        if (!Notifications.TryGetValue(username, out var list))
        {
            Notifications[username] = list = new List<Notification>();
        }

        var notification = new Notification { Verb = verb, Actor = actor, Object = actor, ForeignId = foreignId };
        list.Add(notification);
        Notified?.Invoke(username, notification);
    }

    // The timeline follows the user feeds of those one follows: it holds their activities, the ones published
    // while following and, as a follow copies a feed's activities, the ones from before; unfollowing removes them.
    public IEnumerable<FeedActivity> Timeline(string username)
    {
        return Follows.Where(f => f.Follower == username)
            .SelectMany(f => Feeds.GetValueOrDefault("user:" + f.Followed) ?? []);
    }

    // A published recipe goes to its author's feed and to one tag feed per diet, category and pair of both.
    public void PublishRecipe(RecipeHashItem recipe)
    {
        RemoveActivities(recipe.Id!);
        var activity = new FeedActivity { Actor = recipe.Author!, Verb = "post", Object = recipe.Name!, ForeignId = recipe.Id! };
        SetMacros(activity, recipe);

        var diets = (recipe.DietTypes ?? []).Where(d => d != DietType.All).Select(d => d.ToString().ToLower()).Distinct().ToArray();
        var categories = (recipe.FoodTypes ?? []).Where(c => c != FoodCategoryType.All).Select(c => c.ToString().ToLower()).Distinct().ToArray();
        var tags = new[] { "all" }.Concat(diets).Concat(categories).Concat(diets.SelectMany(d => categories.Select(c => $"{d}_{c}")));

        foreach (var feed in tags.Select(t => "tag:" + t).Prepend("user:" + activity.Actor))
        {
            if (!Feeds.TryGetValue(feed, out var list))
            {
                Feeds[feed] = list = new List<FeedActivity>();
            }

            list.Add(activity);
        }
    }

    public void UpdateRecipeActivity(RecipeHashItem recipe)
    {
        foreach (var activity in Feeds.Values.SelectMany(f => f).Where(a => a.ForeignId == recipe.Id).Distinct())
        {
            activity.Object = recipe.Name!;
            SetMacros(activity, recipe);
        }
    }

    public void RemoveActivities(string foreignId)
    {
        foreach (var list in Feeds.Values)
        {
            list.RemoveAll(a => a.ForeignId == foreignId);
        }
    }

    // Removes the account and everything that belongs to it or names it.
    public void DeleteUser(string username)
    {
        var ownRecipes = Data.GetValueOrDefault(username)?.Recipes.Values.Where(r => !r.IsFavorited).Select(r => r.Id!) ?? [];
        foreach (var id in ownRecipes.Append(username))
        {
            Images.Remove(id);
        }

        Accounts.Remove(username);
        Directory.Remove(username);
        Data.Remove(username);
        foreach (var token in RefreshTokens.Where(t => t.Value == username).Select(t => t.Key).ToArray())
        {
            RefreshTokens.Remove(token);
        }

        Follows.RemoveAll(f => f.Follower == username || f.Followed == username);
        LogGrants.RemoveAll(g => g.Owner == username || g.Viewer == username);
        GroceryShares.RemoveAll(s => s.Sharer == username || s.Recipient == username);
        Feeds.Remove("user:" + username);
        foreach (var list in Feeds.Values)
        {
            list.RemoveAll(a => a.Actor == username);
        }

        Notifications.Remove(username);
        foreach (var list in Notifications.Values)
        {
            list.RemoveAll(n => n.Actor == username);
        }
    }

    private static void SetMacros(FeedActivity activity, RecipeHashItem recipe)
    {
        double Get(NutrientType nutrient) => recipe.NutrientLookUp?.TryGetValue(nutrient, out var value) == true ? value ?? 0 : 0;
        activity.Calories = Get(NutrientType.Calories);
        activity.Protein = Get(NutrientType.Protein);
        activity.Carbs = Get(NutrientType.Carbs);
        activity.Fat = Get(NutrientType.Fat);
    }
}

// The nutrient sums the app shows: a food is its per-unit values times UnitAmount times Multiplier,
// a recipe serving is its foods divided by ServingsInRecipe, a plan is its meals' foods plus recipe
// servings. Each nutrient is added once, whichever of its alias names the dictionary holds it under.
public static class Nutrition
{
    public static RecipeHashItem WithNutrients(RecipeHashItem recipe)
    {
        var total = new Dictionary<NutrientType, double?>();
        foreach (var food in recipe.Foods ?? [])
        {
            Add(total, food.NutrientsPerUnitLookUp, food.UnitAmount * (food.Multiplier ?? 1));
        }

        var servings = Math.Max(1, recipe.ServingsInRecipe);
        recipe.NutrientLookUp = total.ToDictionary(n => n.Key, n => n.Value / servings);
        return recipe;
    }

    public static PlanHashItem WithNutrients(PlanHashItem plan)
    {
        plan.Meals = Clean(plan.Meals);
        var total = new Dictionary<NutrientType, double?>();
        foreach (var meal in plan.Meals)
        {
            foreach (var food in meal.Foods!)
            {
                Add(total, food.NutrientsPerUnitLookUp, food.UnitAmount * (food.Multiplier ?? 1));
            }

            foreach (var recipe in meal.Recipes!)
            {
                Add(total, recipe.Recipe!.NutrientLookUp, recipe.Servings);
            }
        }

        plan.NutrientLookUp = total;
        return plan;
    }

    // Meals with empty lists in place of missing ones, which the app's ToDetailItem needs.
    public static IReadOnlyList<MealDetailItem> Clean(IReadOnlyList<MealDetailItem>? meals)
    {
        return (meals ?? []).Select(m => new MealDetailItem
        {
            Id = m.Id, Name = m.Name, Foods = m.Foods ?? [],
            Recipes = (m.Recipes ?? []).Where(r => r.Recipe != null).ToArray()
        }).ToArray();
    }

    private static void Add(Dictionary<NutrientType, double?> total, IDictionary<NutrientType, double?>? values, double factor)
    {
        foreach (var (nutrient, value) in values ?? new Dictionary<NutrientType, double?>())
        {
            if (value.HasValue)
            {
                total[nutrient] = (total.GetValueOrDefault(nutrient) ?? 0) + value * factor;
            }
        }
    }
}
