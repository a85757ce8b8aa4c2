/*
 * End-to-end tests that drive the mobile app's router in bUnit through `AppScreen`, each signed in
 * as a fresh verified user from `TestApi`, and cover log sharing, grocery list editing, merging
 * foods into lists and sharing lists through notifications. Every UI step goes through the helpers
 * at the bottom: `Find` and `Shown` wait for visible elements, `Tap` and `Click` click them with
 * retries, and `SyncedAsync` polls the API until the phone's changes have landed. Tests that check
 * what was saved dispose the first screen and start a second one for the same user, so the second
 * screen can only show what the API returned.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using ValtaVan.Models.Food;
using ValtaVan.Models.FoodApi;
using ValtaVan.Models.GroceryList;
using ValtaVan.Models.Logging;
using ValtaVan.Models.Recipe;
using ValtaVan.Models.User;
using ValtaVan.Tests.UILibrary;
using ValtaVan.UILibrary.Components.Groceries;
using ValtaVan.UILibrary.Models;
using ValtaVan.UILibrary.Models.Dictionaries;
using ValtaVan.UILibrary.Services.Interfaces;
using Xunit;
using IElement = AngleSharp.Dom.IElement;
using Router = Bunit.IRenderedComponent<ValtaVan.Mobile.RouterMobile>;
using User = (string Username, string Email, string Password);

namespace ValtaVan.Tests.Jobs;

public class SharingAndGroceryJobTests
{
    /// <summary>
    /// Upper bound for every `WaitForAssertion` here; if the markup has not reached the expected
    /// state by then, the assertion's failure ends the test.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);

    [Fact]
    public async Task I_share_my_log_with_a_user_found_by_name_who_then_views_it_read_only_with_my_goals()
    {
        // The owner is never searched for, so a plain account is enough; the viewer must be found
        // by name search, so they sign in once first.
        var owner = await TestApi.CreateVerifiedUserAsync("owner");
        var viewer = await SignedInOnceAsync("viewer");
        // The owner's screen is disposed before the viewer's screen starts, so the two phones
        // never run at the same time.
        using (var screen = new AppScreen())
        {
            var router = await StartAsync(screen, owner);
            await Tab(router, "Log");
            Find(router, ".addmeal-button");
            // Logs 2 cups at 200 kcal each, so the viewer should later see 400 kcal against this
            // 2345 goal.
            await LogRiceTodayAsync(screen, calorieGoal: 2345, owner.Username);
            await OpenLogSharing(router);
            await Click(router, ".log-permissions__share-button", "Manage Sharing");
            await Click(router, ".share-with-friends-button");
            // An empty search box shows a prompt rather than results.
            Find(router, ".no-results", "Enter username to see search results");
            await Find(router, "input[type=search]").InputAsync(new ChangeEventArgs { Value = "nobody" });
            Find(router, ".no-results", "No results found for \"nobody\"");
            // Only the first 12 characters are typed, so the search must match by prefix; the
            // range expression throws if the username is shorter than 12 characters.
            await Find(router, "input[type=search]").InputAsync(new ChangeEventArgs { Value = viewer.Username[..12] });
            await Click(router, ".usernames__item", viewer.Username);
            Find(router, ".log-permission__user", viewer.Username);
        }

        using var friend = new AppScreen();
        var view = await StartAsync(friend, viewer);
        await Tab(view, "Log");
        await OpenLogSharing(view);
        await Click(view, ".usernames__item", owner.Username);
        Find(view, ".readonly-user-message", owner.Username);
        Find(view, ".macro-row__name", "Rice");
        // Read-only means none of the add or delete controls is visible to the viewer.
        Assert.Empty(Shown(view, ".addfood-button, .addmeal-button, .delete-button__container"));
        await Click(view, ".nutrition-header");
        // 400 is 2 cups × 200 kcal from `LogRiceTodayAsync`, shown against the owner's goal of
        // 2345, not the viewer's own goal.
        Find(view, ".macro-display__section-value", "400/2345");
    }

    [Fact]
    public async Task I_stop_sharing_with_one_user_and_another_drops_my_log_and_the_lists_and_access_follow()
    {
        // None of these users needs to be found by search, because permissions are granted
        // directly by username through the service.
        var owner = await TestApi.CreateVerifiedUserAsync("owner");
        var dropped = await TestApi.CreateVerifiedUserAsync("dropped");
        var viewer = await TestApi.CreateVerifiedUserAsync("viewer");
        using (var screen = new AppScreen())
        {
            var router = await StartAsync(screen, owner);
            // Both grants are made before the Log tab opens, so the sharing page loads with two
            // users already listed.
            await screen.Get<IFoodLoggerService>().GrantUserPermission(dropped.Username);
            await screen.Get<IFoodLoggerService>().GrantUserPermission(viewer.Username);
            await Tab(router, "Log");
            await OpenLogSharing(router);
            await Click(router, ".log-permissions__share-button", "Manage Sharing");
            // Clicks the `main2-text` styled element inside the dropped user's row, which takes
            // that user off the list.
            await Tap(router, ".log-permission__user", dropped.Username, "div[style*='main2-text']");
            // Waits until the dropped user's row is gone, then checks that the viewer's row is
            // still there.
            router.WaitForAssertion(() => Assert.DoesNotContain(Shown(router, ".log-permission__user"), e => e.TextContent.Contains(dropped.Username)), Wait);
            Find(router, ".log-permission__user", viewer.Username);
        }

        using (var screen = new AppScreen())
        {
            var router = await StartAsync(screen, viewer);
            await Tab(router, "Log");
            await OpenLogSharing(router);
            await Click(router, ".log-permissions__share-button", "Manage Sharing");
            // From the receiving side, the viewer removes the owner's log that was shared with
            // them.
            await Tap(router, ".log-permission__user", owner.Username, "div[style*='main2-text']");
            Find(router, ".log-permissions__none", "No one has shared their logs with you yet");
            // The empty message must still be there after going back, so the removal was not just
            // a change to that one page.
            await Back(router, "Manage Sharing");
            Find(router, ".log-permissions__none", "No one has shared their logs with you yet");
        }

        // A new screen for the dropped user checks that their access really ended.
        using var lost = new AppScreen();
        var view = await StartAsync(lost, dropped);
        await Tab(view, "Log");
        await OpenLogSharing(view);
        Find(view, ".log-permissions__none", "No one has shared their logs with you yet");
    }

    [Fact]
    public async Task I_create_and_delete_grocery_lists_and_the_api_keeps_what_is_left()
    {
        var user = await TestApi.CreateVerifiedUserAsync("shopper");
        // The expected default title uses today's month and day without leading zeros, e.g.
        // "Groceries 3/7" on the 7th of March.
        var name = $"Groceries {DateTime.Now.Month}/{DateTime.Now.Day}";
        using (var screen = new AppScreen())
        {
            var router = await StartAsync(screen, user);
            await Tab(router, "Groceries");
            Find(router, "div", "No grocery lists have been created...");
            // Each pass creates a list with "+" and returns to the overview, giving two lists with
            // the same default name.
            for (var i = 0; i < 2; i++)
            {
                await Click(router, ".header__plus");
                Find(router, ".edit-title", name);
                await Click(router, ".header__back-button");
            }

            router.WaitForAssertion(() => Assert.Equal(2, Shown(router, ".macro-row__title").Count()), Wait);
            // `Click` acts on the last shown match, so the delete icon of the last list is used
            // and a confirmation dialog must appear.
            await Click(router, ".icon-button");
            Find(router, ".modal-content", "Are you sure you want to delete?");
            await Click(router, ".buttons-container__button", "Delete");
            router.WaitForAssertion(() => Assert.Single(Shown(router, ".macro-row__title")), Wait);
        }

        // The restarted screen loads lists only from the API, so the one remaining list proves the
        // deletion was saved there.
        using var restarted = new AppScreen();
        var again = await StartAsync(restarted, user);
        await Tab(again, "Groceries");
        Find(again, ".macro-row__title", name);
        Assert.Single(Shown(again, ".macro-row__title"));
    }

    [Fact]
    public async Task I_edit_a_list_and_every_change_is_on_the_api_after_a_restart()
    {
        var user = await TestApi.CreateVerifiedUserAsync("shopper");
        using (var screen = new AppScreen())
        {
            var router = await StartAsync(screen, user);
            await NewList(router);
            // With no one followed, the share picker shows a message instead of friends.
            await Click(router, ".grocery-buttons > div", "Share");
            Find(router, ".select-friend__title", "You are not following any friends");
            await Back(router, "Share Groceries");
            // Pressing Done with an empty name must show a validation error rather than add an
            // item.
            await Click(router, ".grocery-buttons > div", "Item");
            await Click(router, "button", "Done");
            Find(router, ".error-message", "A name needs to be provided.");
            foreach (var item in new[] { "Milk", "Eggs", "Bread" })
            {
                await Click(router, ".grocery-buttons > div", "Item");
                await Type(router, "Item Name", item);
                await Click(router, "button", "Done");
                Find(router, ".grocery-items__row-container", item);
            }

            // Ticking Eggs turns its button icon into the undo arrow.
            await Tap(router, ".grocery-items__row-container", "Eggs", "button");
            Find(router, ".grocery-items__row-container", "Eggs", ".fa-rotate-left");
            // Bread is ticked and then unticked, so it ends with the check icon again and Eggs
            // stays the only ticked item.
            await Tap(router, ".grocery-items__row-container", "Bread", "button");
            Find(router, ".grocery-items__row-container", "Bread", ".fa-rotate-left");
            await Tap(router, ".grocery-items__row-container", "Bread", "button");
            Find(router, ".grocery-items__row-container", "Bread", ".fa-check");
            // With only Eggs ticked, the first Cross leaves two of the three rows shown.
            await Click(router, ".grocery-buttons > div", "Cross");
            router.WaitForAssertion(() => Assert.Equal(2, Shown(router, ".grocery-items__row-container").Count()), Wait);
            // The second Cross brings all three rows back, and deleting Bread then leaves Milk and
            // Eggs.
            await Click(router, ".grocery-buttons > div", "Cross");
            await Tap(router, ".grocery-items__row-container", "Bread", ".grocery-items__delete");
            router.WaitForAssertion(() => Assert.Equal(2, Shown(router, ".grocery-items__row-container").Count()), Wait);

            await Click(router, ".edit-title__icon");
            // Clearing the name and going back must be refused with a message; the second attempt
            // with "Weekly" is accepted.
            await Type(router, "e.g. 1 Week", "");
            await Back(router, "Change Grocery Name");
            Find(router, "div", "A name needs to be entered.");
            await Type(router, "e.g. 1 Week", "Weekly");
            await Back(router, "Change Grocery Name");
            Find(router, ".edit-title", "Weekly");

            await Click(router, ".grocery-items__description", "Milk");
            await Type(router, "Item Name", "Oat milk");
            await Type(router, "Item Description", "1 l");
            await Click(router, "button", "Done");
            Find(router, ".grocery-items__row-container", "Oat milk");
            // Waits until the API holds the edited item, because the screen is disposed right
            // after and unsent changes would be lost.
            await SyncedAsync(screen, lists => lists.Any(l => l.Items.Any(i => i.Name == "Oat milk" && i.Description == "1 l")));
        }

        using var restarted = new AppScreen();
        var again = await StartAsync(restarted, user);
        await Tab(again, "Groceries");
        await Click(again, ".macro-row__title", "Weekly");
        Assert.Contains("1 l", Find(again, ".grocery-items__row-container", "Oat milk").TextContent);
        // The edited item is expected unticked and Eggs ticked, which matches the ticks made
        // before the restart.
        Assert.Null(Row(again, "Oat milk").QuerySelector(".grocery-items__completed"));
        Assert.NotNull(Row(again, "Eggs").QuerySelector(".grocery-items__completed"));
        Assert.DoesNotContain(Shown(again, ".grocery-items__row-container"), e => e.TextContent.Contains("Bread"));
    }

    [Fact]
    public async Task I_add_a_recipe_and_a_log_day_to_a_list_and_their_foods_merge_with_its_items()
    {
        var user = await TestApi.CreateVerifiedUserAsync("cook");
        using var screen = new AppScreen();
        var router = await StartAsync(screen, user);
        // The start page is the log; the add-meal button shows that it has loaded before anything
        // is logged.
        router.WaitForAssertion(() => Assert.NotEmpty(router.FindAll(".addmeal-button")), Wait);
        await LogRiceTodayAsync(screen, calorieGoal: 2000, user.Username);
        var foods = new[] { Food("rice", "Rice", "cup", 1), Food("beans", "Beans", "oz", 3) };
        // The recipe lists 1 cup of rice and 3 oz of beans, with two servings in the recipe.
        await screen.Get<IValtaVanService>().CreateRecipeAsync(new RecipeHashItem { Id = Guid.NewGuid().ToString(), Name = "Rice bowl", ServingsInRecipe = 2, Foods = foods, NutrientLookUp = new Dictionary<NutrientType, double?>() }, [], []);
        await NewList(router);

        // Opening the recipe picker and backing out must return to a page that has the footer
        // navigation.
        await Click(router, ".grocery-buttons > div", "Recipe");
        await Back(router, "Select Recipe");
        router.WaitForAssertion(() => Assert.NotEmpty(router.FindAll(".nav-footer")), Wait);
        await Click(router, ".grocery-buttons > div", "Recipe");
        await Click(router, ".recent-row", "Rice bowl");
        // The recipe's foods come in at their listed amounts.
        Assert.Contains("1 cup", Find(router, ".grocery-items__row-container", "Rice").TextContent);
        Assert.Contains("3 oz", Find(router, ".grocery-items__row-container", "Beans").TextContent);
        // Rice is ticked so the test can check that the later merge clears the tick.
        await Tap(router, ".grocery-items__row-container", "Rice", "button");
        Find(router, ".grocery-items__row-container", "Rice", ".fa-rotate-left");

        await Click(router, ".grocery-buttons > div", "Day");
        // Picks the calendar cell whose text is today's day number, the day rice was logged.
        await Shown(router, ".calendar__item-container").First(e => e.TextContent.Trim() == DateTime.Now.Day.ToString()).ClickAsync(new MouseEventArgs());
        await Click(router, ".import-button", "Generate Grocery List");
        // The day's 2 logged cups of rice merge into the list's 1 cup, giving 3 cup; the tick is
        // cleared and beans stay at 3 oz.
        router.WaitForAssertion(() => Assert.Contains("3 cup", Row(router, "Rice").TextContent), Wait);
        Assert.Null(Row(router, "Rice").QuerySelector(".grocery-items__completed"));
        Assert.Contains("3 oz", Row(router, "Beans").TextContent);
        // Merged foods do not add rows, so only Rice and Beans remain.
        Assert.Equal(2, Shown(router, ".grocery-items__row-container").Count());
    }

    [Fact]
    public async Task I_share_a_list_with_a_followed_friend_who_saves_it_from_the_notification_unless_it_was_deleted()
    {
        var owner = await TestApi.CreateVerifiedUserAsync("owner");
        var friend = await TestApi.CreateVerifiedUserAsync("friend");
        string sharedId, goneId;
        using (var screen = new AppScreen())
        {
            var router = await StartAsync(screen, owner);
            // Following the friend puts them in the share picker.
            await screen.Get<IGetStreamService>().FollowUserAsync(friend.Username);
            await NewList(router);
            await Click(router, ".grocery-buttons > div", "Item");
            await Type(router, "Item Name", "Apples");
            await Click(router, "button", "Done");
            Find(router, ".grocery-items__row-container", "Apples");
            // The list must reach the API before it is shared, because the friend later loads it
            // from there.
            await SyncedAsync(screen, lists => lists.Any(l => l.Items.Any(i => i.Name == "Apples")));
            await Click(router, ".grocery-buttons > div", "Share");
            // The click is left running so the success notification can be checked while it is
            // still in flight; it is awaited afterwards.
            var sharing = Click(router, ".usernames__item", friend.Username);
            Find(router, ".notification-display", $"Successfully shared with {friend.Username}");
            await sharing;
            // The owner has exactly one list at this point, because "Gone" is created later.
            sharedId = (await screen.Get<IValtaVanService>().GetOverviewGroceryLists()).Single().Id;

            // This second list is shared and then deleted, so the friend receives a notification
            // for a list that no longer exists.
            var gone = new GroceryList { Name = "Gone" };
            await screen.Get<IValtaVanService>().CreateGroceryList(gone);
            await screen.Get<IGetStreamService>().ShareGroceryListAsync(friend.Username, gone.Id);
            await screen.Get<IValtaVanService>().DeleteGroceryList(gone.Id);
            goneId = gone.Id;
        }

        using var phone = new AppScreen();
        // One `sharegrocery` notification per list, with the deleted list first; `object` carries
        // the owner's username and `foreign_id` the list id.
        var shares = new[] { goneId, sharedId }.Select(id =>
            $$"""{"id":"{{id}}","verb":"sharegrocery","is_seen":false,"created_at":"{{DateTime.UtcNow:o}}","activities":[{"verb":"sharegrocery","object":"{{owner.Username}}","foreign_id":"{{id}}"}]}""");
        // The predicate accepts any invocation, so every call for the notification feed returns
        // both entries.
        phone.Context.JSInterop.Setup<string>("getActivitiesFromNotificationFeed", _ => true).SetResult($"[{string.Join(",", shares)}]");
        var view = await StartAsync(phone, friend);
        // Clicks a div inside the last shown header to open the notifications.
        await Tap(view, ".header", "", "div");
        view.WaitForAssertion(() => Assert.Equal(2, Shown(view, ".notification__download-button").Count()), Wait);
        // The first button belongs to the deleted list, so saving it must report that the list is
        // gone.
        var saving = Shown(view, ".notification__download-button").First().ClickAsync(new MouseEventArgs());
        Find(view, ".notification-display", "This list no longer exists");
        await saving;
        // The last button saves the shared list, which then opens with the owner's Apples item.
        await Shown(view, ".notification__download-button").Last().ClickAsync(new MouseEventArgs());
        await Click(view, ".macro-row__title");
        Find(view, ".grocery-items__row-container", "Apples");
    }

    [Theory]
    [InlineData("no day", 1, true, 1)]
    [InlineData("a day with a deleted recipe", 3, false, 1)]
    [InlineData("a recipe", 2, false, 2)]
    public async Task Adding_to_a_list_merges_same_foods_into_its_items(string added, double rice, bool ticked, int count)
    {
        // The existing list holds 1 cup of rice, already ticked; each case adds to it and checks
        // the item count and the rice amount and tick.
        var presenter = new GroceryListPresenter(ServiceRuleTests.FakeValtaVanService.With());
        var existing = new Dictionary<string, GroceryItem> { { "rice", new GroceryItem { Id = "rice", Name = "Rice", UnitName = "cup", Value = 1, Selected = true } } };
        // A recipe whose only food is 3 oz of beans; the day meal includes it alongside 2 cups of
        // rice.
        var deleted = new RecipeViewItem { Id = "deleted", ServingsInRecipe = 1, Foods = new[] { Food("beans", "Beans", "oz", 3) }.Select(FoodViewItem.Create).ToArray() };
        var day = new DayMealPlanViewItem
        {
            Meals = new[] { new MealViewItem { Name = "Lunch", Ingredients = new[] { new FoodViewItem { Id = "rice", Name = "Rice", UnitName = "cup", UnitAmount = 2 } }, Recipes = new[] { new RecipeServingsAmountViewItem(deleted) { Servings = 1 } } } }
        };
        var recipe = new RecipeViewItem { Id = "bowl", ServingsInRecipe = 4, Foods = new[] { Food("rice", "Rice", "cup", 1), Food("beans", "Beans", "oz", 3) }.Select(FoodViewItem.Create).ToArray() };

        // With no plans, rice stays at 1 cup and ticked. For the day, 1 + 2 = 3 cups, the tick is
        // cleared and the recipe's beans are not added. For the recipe, 1 + 1 = 2 cups and beans
        // are added as a second item, even though the recipe has 4 servings.
        var items = added switch
        {
            "no day" => await presenter.GenerateGroceryItems(Array.Empty<PlanSelected>(), existing),
            "a recipe" => presenter.GenerateGroceryItems(recipe, existing),
            _ => await presenter.GenerateGroceryItems(new[] { new PlanSelected { Plan = day, Amount = 1 } }, existing)
        };

        Assert.Equal(count, items.Count);
        var item = items.Single(i => i.Id == "rice");
        Assert.Equal((rice, ticked), (item.Value, item.Selected));
    }

    [Fact]
    public async Task Sharing_my_log_offers_neither_me_nor_the_users_i_already_share_with()
    {
        var owner = await TestApi.CreateVerifiedUserAsync("owner");
        var shared = await SignedInOnceAsync("shared");
        var other = await SignedInOnceAsync("other");
        using var screen = new AppScreen();
        var router = await StartAsync(screen, owner);
        await screen.Get<IFoodLoggerService>().GrantUserPermission(shared.Username);
        await Tab(router, "Log");
        await OpenLogSharing(router);
        await Click(router, ".log-permissions__share-button", "Manage Sharing");
        await Click(router, ".share-with-friends-button");
        // Neither the owner nor a user who already has access may be offered; a third user who has
        // signed in once must be.
        foreach (var (username, offered) in new[] { (owner.Username, false), (shared.Username, false), (other.Username, true) })
        {
            await Find(router, "input[type=search]").InputAsync(new ChangeEventArgs { Value = username });
            router.WaitForAssertion(() => Assert.Equal(offered, Shown(router, ".usernames__item").Any(e => e.TextContent.Contains(username))), Wait);
            // The "No results found" text appears exactly when the name is not offered.
            Assert.Equal(!offered, router.Markup.Contains($"No results found for \"{username}\""));
        }
    }

    [Fact]
    public async Task Sharing_search_keeps_the_latest_text_s_users_when_an_earlier_lookup_ends_last()
    {
        var owner = await TestApi.CreateVerifiedUserAsync("owner");
        var other = await SignedInOnceAsync("other");
        using var screen = new AppScreen();
        var earlier = new TaskCompletionSource();
        // The original lookup service is resolved first and wrapped, then the wrapper is
        // registered before the app starts, so the app only uses the wrapper.
        screen.Context.Services.AddSingleton<IGlobalUsersService>(new HeldLookups(screen.Get<IGlobalUsersService>(), "nobody", earlier.Task));
        var router = await StartAsync(screen, owner);
        await Tab(router, "Log");
        await OpenLogSharing(router);
        await Click(router, ".log-permissions__share-button", "Manage Sharing");
        await Click(router, ".share-with-friends-button");
        // The lookup for "nobody" is held, so this input does not finish until the test releases
        // it.
        var held = Find(router, "input[type=search]").InputAsync(new ChangeEventArgs { Value = "nobody" });
        // The later text's lookup completes first and shows the other user.
        await Find(router, "input[type=search]").InputAsync(new ChangeEventArgs { Value = other.Username });
        Find(router, ".usernames__item", other.Username);
        // Releasing the earlier lookup lets its result arrive last; the other user must still be
        // shown afterwards.
        earlier.SetResult();
        await held;
        Find(router, ".usernames__item", other.Username);
    }

    // The phone's user lookups, except that the one for the held text ends only when the test lets it.
    private sealed class HeldLookups(IGlobalUsersService users, string heldText, Task held) : IGlobalUsersService
    {
        public Task<UserResult> GetUserAsync(string username) => users.GetUserAsync(username);

        public async Task<IReadOnlyList<UserResult>> GetUsersStartWithAsync(string str)
        {
            // Only the held text waits; every other lookup goes straight to the wrapped service.
            if (str == heldText) await held;
            return await users.GetUsersStartWithAsync(str);
        }

        public Task MakeSureUsersUpToDateAsync() => users.MakeSureUsersUpToDateAsync();
    }

    // A user who has signed in once on their own phone, which lists them in the user directory.
    private static async Task<User> SignedInOnceAsync(string name)
    {
        var user = await TestApi.CreateVerifiedUserAsync(name);
        using var client = new HttpClient { BaseAddress = new Uri(TestApi.Url) };
        // Signs in with the account's email and password and reads the `idToken` from the JSON
        // reply.
        var signIn = await client.PostAsJsonAsync("identity/signin", new { email = user.Email, password = user.Password });
        var token = (await signIn.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("idToken").GetString();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        (await client.GetAsync("api/user/update")).EnsureSuccessStatusCode();
        return user;
    }

    /// <summary>
    /// The nutrient lookup is empty, so these foods carry no nutrient values.
    /// </summary>
    private static FoodDetailItem Food(string id, string name, string unit, double amount) =>
        new() { Id = id, Name = name, UnitName = unit, UnitAmount = amount, NutrientsPerUnitLookUp = new Dictionary<NutrientType, double?>() };

    // Logs 2 cups of rice (200 kcal each) for today and sets the calorie goal, through the app's services.
    private static async Task LogRiceTodayAsync(AppScreen screen, double calorieGoal, string username)
    {
        var logger = screen.Get<IFoodLoggerService>();
        var day = await logger.GetDayLogInfo(DateTime.Today);
        // Replaces the ingredients of the day's first meal, so the loaded log must have at least
        // one meal.
        day.Meals[0].Ingredients = new[]
        {
            new FoodViewItem { Id = "rice", Name = "Rice", UnitName = "cup", UnitAmount = 2, NutrientLookUpPerUnit = new Dictionary<NutrientType, double?> { { NutrientType.Calories, 200 } } }
        };
        await logger.SaveDayLogInfo(DateTime.Today, day);
        // The path uses month, day and four-digit year joined by underscores, with no leading
        // zeros; the wait lasts until the API returns a log for that path.
        await SyncedAsync<object>(screen, $"api/logplans/{DateTime.Today:M_d_yyyy}", log => log != null);
        // `ToDictionary` makes a new dictionary, so changing the calorie goal leaves the shared
        // default goals as they were.
        var goals = new LogGoals { LookUp = NutrientDailyValue.DefaultGoalsLookUp.ToDictionary(p => p.Key, p => p.Value) };
        goals.LookUp[NutrientType.Calories] = calorieGoal;
        await screen.Get<ILogGoalService>().SetLogGoals(username, goals);
    }

    // As on the phone, the App (which wires the messenger to the phone) exists before the screen starts.
    private static Task<Router> StartAsync(AppScreen screen, User user)
    {
        // Only the side effect of building the App matters; the returned instance is thrown away.
        screen.Get<Microsoft.Maui.IApplication>();
        return screen.StartSignedInAsync(user);
    }

    // Elements the person can see: none of their ancestors is a hidden tab, page or dialog.
    private static IEnumerable<IElement> Shown(Router router, string css) =>
        router.FindAll(css).Where(e => e.Closest("[hidden], [style*='display: none']") == null);

    // The last shown match that holds the text (and an element that matches inner), once there is one.
    private static IElement Find(Router router, string css, string text = "", string inner = null)
    {
        // An empty `text` matches every element, because every string contains the empty string.
        bool Matches(IElement e) => e.TextContent.Contains(text) && (inner == null || e.QuerySelector(inner) != null);
        router.WaitForAssertion(() => Assert.Contains(Shown(router, css), Matches), Wait);
        // The query runs again after the wait, because a render may have replaced the elements
        // that passed the check.
        return Shown(router, css).Last(Matches);
    }

    private static Task Click(Router router, string css, string text = "") => Tap(router, css, text, null);

    // Clicks the last shown match (or its descendant that matches inner) and lets the app finish what the click
    // started; a render between finding and clicking gives the element new handlers, so it is then found again.
    private static async Task Tap(Router router, string css, string text, string inner)
    {
        // Up to five attempts; each one finds the element again before clicking.
        for (var tries = 1; ; tries++)
        {
            var element = Find(router, css, text, inner);
            try
            {
                // `Find` has already made sure a match for `inner` exists, so the `QuerySelector`
                // result is not null.
                await (inner == null ? element : element.QuerySelector(inner)!).ClickAsync(new MouseEventArgs());
                return;
            }
            catch (Exception e) when (tries < 5 && e.Message.Contains("event handler"))
            {
            }
        }
    }

    private static IElement Row(Router router, string name) => Find(router, ".grocery-items__row-container", name);

    // Waits until the phone has sent its changes to the API stand-in, as a person waits before closing the app.
    private static Task SyncedAsync(AppScreen screen, Func<GroceryList[], bool> sent) => SyncedAsync(screen, "api/detailedgroceries", sent);

    private static async Task SyncedAsync<T>(AppScreen screen, string url, Func<T, bool> sent) where T : class
    {
        // Checks up to 100 times with 100 ms between checks, about 10 seconds in all, and then
        // returns without failing if the condition never held.
        for (var i = 0; i < 100 && !sent(await screen.Get<IHttpClientHelper>().GetAsync<T>(url)); i++)
        {
            await Task.Delay(100);
        }
    }

    // A person types (input), and each key comes up (keyup).
    private static async Task Type(Router router, string placeholder, string value)
    {
        await Find(router, $"input[placeholder='{placeholder}']").InputAsync(new ChangeEventArgs { Value = value });
        // The input is found again for the keyup, because the input event may have re-rendered it.
        await Find(router, $"input[placeholder='{placeholder}']").KeyUpAsync(new KeyboardEventArgs());
    }

    // Opens the Groceries tab of a user without lists and creates one with "+".
    private static async Task NewList(Router router)
    {
        await Tab(router, "Groceries");
        // The empty-state text must be visible, so `NewList` only works for a user with no lists
        // yet.
        Find(router, "div", "No grocery lists have been created...");
        await Click(router, ".header__plus");
        // The new list opens empty before the caller adds anything.
        Find(router, ".grocery-list__no-items", "No grocery items");
    }

    private static Task Tab(Router router, string name) => Click(router, ".nav-footer-item", name);

    // The avatar at the top of my loaded log (the last of the header's buttons).
    private static Task OpenLogSharing(Router router)
    {
        // Waits for the log to load so the header buttons belong to the loaded log.
        Find(router, ".addmeal-button");
        // An empty text matches every header button, and `Tap` uses the last one.
        return Tap(router, ".log-header__top-button", "", null);
    }

    /// <summary>
    /// Clicks the back button inside the module header that shows the given title.
    /// </summary>
    private static Task Back(Router router, string title) =>
        Tap(router, ".module-header", title, ".module-header__back-button");
}
