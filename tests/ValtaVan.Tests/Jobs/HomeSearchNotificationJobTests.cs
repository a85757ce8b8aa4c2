/*
 * Drives the signed-in app end to end through bUnit against the test API. It covers home feed
 * paging, search by username prefix and by diet and category filter, notifications and their seen
 * state, live notification events, resume syncing, barcode scanning and the version gate. Tests
 * seed data through an HttpClient signed in as some other user, start an AppScreen whose feed
 * JavaScript calls FeedReads answers over HTTP, then click through the rendered RouterMobile. A
 * failed feed read comes from a JSInterop setup that throws; adding a fresh FeedReads afterwards
 * lets the next read succeed. The 30 second Slow timeout and WaitUntilAsync absorb the
 * asynchronous work between the app and the API.
 */
using System.Net.Http.Json;
using System.Reflection;
using Bunit;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ValtaVan.UILibrary.Authentication;
using ValtaVan.UILibrary.Components.HomeFeed;
using ValtaVan.UILibrary.Components.Search;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.JSInterop;
using System.Text.RegularExpressions;
using ValtaVan.Mobile;
using ValtaVan.Models.Feed;
using ValtaVan.Models.FoodApi;
using ValtaVan.Models.Permissions;
using ValtaVan.UILibrary.Adapters;
using ValtaVan.UILibrary.Services.Interfaces;
using Xunit;
using ZXing.Net.Maui;
using ZXing.Net.Maui.Controls;

namespace ValtaVan.Tests.Jobs;

public class HomeSearchNotificationJobTests
{
    // Waits on the API stand-in are given time on a busy machine.
    private static readonly TimeSpan Slow = TimeSpan.FromSeconds(30);

    // The browser's feed functions (wwwroot/js/feeds.js) on the bUnit JS runtime: each read goes to the feed
    // service stand-in with the signed-in user's stream token and is answered in the shape feeds.js gives.
    private sealed class FeedReads(AppScreen screen) : JSRuntimeInvocationHandlerBase<string>(
        new InvocationMatcher(i => i.Identifier.StartsWith("getActivitiesFrom")), false)
    {
        /// <summary>
        /// The base call lets bUnit record the invocation as it does for any handler. Its own
        /// pending task is discarded because the reply comes from ReadAsync. The matcher takes
        /// every identifier that starts with getActivitiesFrom.
        /// </summary>
        protected override Task<string> HandleAsync(JSRuntimeInvocation invocation)
        {
            _ = base.HandleAsync(invocation);
            return ReadAsync(invocation.Identifier, invocation.Arguments);
        }

        private async Task<string> ReadAsync(string function, IReadOnlyList<object> args)
        {
            // The user is read on every call, so each read carries the token of whoever is signed
            // in on this screen at that moment.
            var user = await screen.Get<IAuthService>().GetUserAsync();
            // args[0] is the feed id. Home reads the timeline group and tag reads the tag group.
            // Any other matched function falls to the notification group, which in these tests is
            // only getActivitiesFromNotificationFeed.
            var feed = function switch
            {
                "getActivitiesFromHomeFeed" => "timeline/" + args[0],
                "getActivitiesFromTagFeed" => "tag/" + args[0],
                _ => "notification/" + args[0]
            };
            // The arguments are positional: args[1] is the page size, a non-empty args[2] is the
            // last id already shown, and a fourth argument of true asks the read to mark the feed
            // seen. For example, (id, 20, "a9", true) adds "&limit=20&id_lt=a9&mark_seen=true",
            // while (id, 10, "") adds only "&limit=10".
            var query = $"?api_key=valtavan-feed-key&limit={args[1]}"
                + (args[2] as string is { Length: > 0 } lastId ? "&id_lt=" + lastId : "")
                + (args.Count > 3 && (bool)args[3] ? "&mark_seen=true" : "");
            using var client = new HttpClient();
            client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", user.StreamToken);
            client.DefaultRequestHeaders.Add("stream-auth-type", "jwt");
            // Only the results array of the response is kept. GetStringAsync throws on a
            // non-success status, so the read fails instead of returning an empty page.
            var results = (JArray)JObject.Parse(await client.GetStringAsync($"{TestApi.Url}api/v1.0/feed/{feed}/{query}"))["results"]!;
            // Item keeps only the verb, object and foreign_id of one activity inside a
            // notification group.
            JObject Item(JToken a) => new() { ["verb"] = a["verb"], ["object"] = a["object"], ["foreign_id"] = a["foreign_id"] };
            // Notification reads come back as groups with id, verb, seen flag, creation time and
            // their trimmed activities. The other feeds come back flat, with the API's actor
            // renamed to author and the calorie and macro fields copied as they are. The result is
            // serialized because the app receives each page as a JSON string.
            return JsonConvert.SerializeObject(function == "getActivitiesFromNotificationFeed"
                ? results.Select(g => new JObject
                {
                    ["id"] = g["id"], ["verb"] = g["verb"], ["is_seen"] = g["is_seen"], ["created_at"] = g["created_at"],
                    ["activities"] = new JArray(g["activities"]!.Select(Item))
                })
                : results.Select(a => new JObject
                {
                    ["id"] = a["id"], ["author"] = a["actor"], ["object"] = a["object"], ["foreign_id"] = a["foreign_id"],
                    ["calories"] = a["calories"], ["protein"] = a["protein"], ["carbs"] = a["carbs"], ["fat"] = a["fat"]
                }));
        }
    }

    /// <summary>
    /// Each screen gets its own FeedReads bound to it. Passing the same phone directory to two
    /// screens makes the second one start from what the first left on the phone.
    /// </summary>
    private static AppScreen NewScreen(string phone = null)
    {
        var screen = new AppScreen(phone);
        screen.Context.JSInterop.AddInvocationHandler(new FeedReads(screen));
        return screen;
    }

    // A user's API client outside the app, as another phone holds it after signing in.
    private static async Task<HttpClient> ApiAsync((string Username, string Email, string Password) user)
    {
        // The idToken from the sign-in reply becomes the Bearer header for every later request.
        // The user/update call must succeed before the client is returned; otherwise it throws.
        var client = new HttpClient { BaseAddress = new Uri(TestApi.Url) };
        var signIn = await client.PostAsJsonAsync("identity/signin", new { email = user.Email, password = user.Password });
        client.DefaultRequestHeaders.Authorization = new("Bearer", (string)JObject.Parse(await signIn.Content.ReadAsStringAsync())["idToken"]);
        (await client.GetAsync("api/user/update")).EnsureSuccessStatusCode();
        return client;
    }

    /// <summary>
    /// The id is a new GUID on every call, so repeated names still publish distinct recipes. A
    /// non-success status fails the test at once.
    /// </summary>
    private static async Task PublishRecipeAsync(HttpClient author, string name, DietType diet = DietType.All, FoodCategoryType category = FoodCategoryType.All)
    {
        (await author.PostAsJsonAsync("api/syncrecipes", new
        {
            id = Guid.NewGuid().ToString(), name, servingsInRecipe = 1, dietTypes = new[] { diet }, categoryTypes = new[] { category }
        })).EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Opens the filter from the header button, then in each radio group checks the input whose
    /// label text equals the given name, and applies. The wait on each group covers the filter page
    /// still rendering, since FindAll does not wait.
    /// </summary>
    private static void Filter(IRenderedComponent<RouterMobile> router, string diet, string category)
    {
        router.WaitForElement(".header-button", Slow).Click();
        foreach (var (group, name) in new[] { ("diet", diet), ("category", category) })
        {
            router.WaitForElement($"input[name={group}]");
            router.FindAll($"input[name={group}]").First(i => i.ParentElement!.TextContent.Trim() == name).Change(true);
        }
        router.Find(".filter__apply").Click();
    }

    // The app's window, made as the phone host makes it.
    private static Window OpenWindow(AppScreen screen) => ((IApplication)screen.App).CreateWindow(new ActivationState(new MauiContext(screen.MauiApp.Services))) as Window;

    /// <summary>
    /// The variable is set only while the action runs, and its earlier value is put back in finally
    /// even if the action throws. A null earlier value removes the variable again.
    /// </summary>
    private static async Task WithSettingAsync(string name, string value, Func<Task> action)
    {
        var old = Environment.GetEnvironmentVariable(name);
        Environment.SetEnvironmentVariable(name, value);
        try { await action(); }
        finally { Environment.SetEnvironmentVariable(name, old); }
    }

    /// <summary>
    /// Hands HomeStack's notification handler a JSON array holding one activity, as a live event
    /// brings it, on the renderer's dispatcher. The object field carries the actor's name and
    /// foreign_id is left empty.
    /// </summary>
    private static Task LiveNotificationAsync(IRenderedComponent<RouterMobile> router, string verb, string actor)
    {
        var stack = router.FindComponent<HomeStack>();
        return stack.InvokeAsync(() => stack.Instance.OnNotificationEvent(JsonConvert.SerializeObject(new[] { new { verb, @object = actor, foreign_id = "" } })));
    }

    [Fact]
    public async Task Home_feed_shows_followed_recipes_loads_more_on_scroll_then_popular_recipes_and_opens_a_recipe()
    {
        var author = await TestApi.CreateVerifiedUserAsync("author");
        var reader = await TestApi.CreateVerifiedUserAsync("reader");
        using var authorApi = await ApiAsync(author);
        // Eleven recipes are one more than the first page of ten, so reaching them all needs a
        // second page.
        for (var i = 1; i <= 11; i++)
        {
            await PublishRecipeAsync(authorApi, $"Bowl {i}");
        }
        using (var readerApi = await ApiAsync(reader))
        {
            (await readerApi.GetAsync($"api/follow/{author.Username}")).EnsureSuccessStatusCode();
        }
        using var screen = NewScreen();

        var router = await screen.StartSignedInAsync(reader);

        // The feed is newest first, so the first page holds Bowl 11 down to Bowl 2. Popular
        // Recipes is absent until the followed feed is exhausted.
        router.WaitForAssertion(() => Assert.Equal(10, router.FindAll(".home-feed .feed-item__title").Count), Slow);
        Assert.Equal("Bowl 11", router.Find(".feed-item__title").TextContent);
        Assert.DoesNotContain("Popular Recipes", router.Markup);
        var home = router.FindComponent<HomeLandingPage>();
        // A scroll while the feed service cannot be reached fails; the next scroll loads the page.
        screen.Context.JSInterop.Setup<string>("getActivitiesFromHomeFeed", _ => true).SetException(new JSException("offline"));
        await Assert.ThrowsAsync<JSException>(() => home.InvokeAsync(home.Instance.OnLoadMoreFeed));
        // The handler added last answers the next read, so this FeedReads takes over from the
        // throwing setup.
        screen.Context.JSInterop.AddInvocationHandler(new FeedReads(screen));
        await home.InvokeAsync(home.Instance.OnLoadMoreFeed);
        // The second page brings Bowl 1 at index 10, ending the followed feed. Popular Recipes
        // then follows and lists Bowl 11 again among its recipes.
        router.WaitForAssertion(() => Assert.Contains("Popular Recipes", router.Markup), Slow);
        var titles = router.FindAll(".feed-item__title").Select(t => t.TextContent).ToList();
        Assert.Equal("Bowl 1", titles[10]);
        Assert.Contains("Bowl 11", titles.Skip(11));

        // Index 10 is Bowl 1, so the click must open that recipe's page.
        router.FindAll(".feed-item__title")[10].Click();
        router.WaitForAssertion(() => Assert.Equal("Bowl 1", router.Find(".recipe-title div").TextContent), Slow);
    }

    [Fact]
    public async Task Search_from_an_empty_feed_finds_users_by_prefix_and_filters_recipes_by_tag_opening_profile_and_recipe()
    {
        var cook = await TestApi.CreateVerifiedUserAsync("cook");
        using (var cookApi = await ApiAsync(cook))
        {
            await PublishRecipeAsync(cookApi, "Tofu Wrap", DietType.Vegan, FoodCategoryType.Lunch);
        }
        using var screen = NewScreen();
        var router = await screen.StartSignedInAsync(await TestApi.CreateVerifiedUserAsync("searcher"));

        // The searcher follows no one, so the home feed is empty and its no-feed button leads to
        // search.
        router.WaitForElement("button.no-feed", Slow).Click();
        // Only the first twelve characters of the generated username are typed, so the user is
        // found by prefix.
        router.WaitForElement(".search input", Slow).Input(cook.Username[..12]);
        router.WaitForAssertion(() => Assert.Equal(cook.Username, router.Find(".usernames__username").TextContent), Slow);
        router.Find(".usernames__item").Click();
        // The profile offers Follow because the searcher does not follow the cook.
        router.WaitForAssertion(() => Assert.Equal("Follow", router.Find(".follow-button").TextContent), Slow);
        Assert.Contains(router.FindAll(".module-header__title"), t => t.TextContent == cook.Username);

        // The second footer item goes back to the search tab, so the profile's follow button
        // disappears.
        router.FindAll(".nav-footer-item")[1].Click();
        router.WaitForAssertion(() => Assert.Empty(router.FindAll(".follow-button")), Slow);
        router.WaitForElement(".search input", Slow).Input("nobody-by-this-name");
        router.WaitForAssertion(() => Assert.Equal("No results for search term \"nobody-by-this-name\"", router.Find(".user-no-results").TextContent), Slow);
        // The x clears the user search before the recipe filter is used.
        router.Find(".search__x").Click();
        // Paleo with Drink is expected to match nothing. Vegan with Lunch matches the cook's Tofu
        // Wrap, and the header button then names that filter.
        Filter(router, "Paleo", "Drink");
        router.WaitForAssertion(() => Assert.Equal("No Results", router.Find(".recipe-no-results").TextContent), Slow);
        Filter(router, "Vegan", "Lunch");
        router.WaitForAssertion(() => Assert.Contains("Vegan Lunch", router.Find(".header-button").TextContent), Slow);
        // The click sits inside WaitForAssertion so it is retried until Tofu Wrap is among the
        // results, which may also hold other tests' recipes.
        router.WaitForAssertion(() => router.FindAll(".recipe-photo").First(t => t.TextContent.Contains("Tofu Wrap")).Click(), Slow);
        router.WaitForAssertion(() => Assert.Equal("Tofu Wrap", router.Find(".recipe-title div").TextContent), Slow);
    }

    [Fact]
    public async Task Search_loads_the_next_page_of_a_filter_after_a_failed_scroll()
    {
        using (var cookApi = await ApiAsync(await TestApi.CreateVerifiedUserAsync("cook")))
        {
            // Twenty-one recipes are one past the first page of twenty.
            for (var i = 1; i <= 21; i++)
            {
                await PublishRecipeAsync(cookApi, $"Stew {i}", DietType.Keto, FoodCategoryType.Dinner);
            }
        }
        using var screen = NewScreen();
        var router = await screen.StartSignedInAsync(await TestApi.CreateVerifiedUserAsync("searcher"));
        router.FindAll(".nav-footer-item")[1].Click();
        Filter(router, "Keto", "Dinner");
        router.WaitForAssertion(() => Assert.Equal(20, router.FindAll(".recipe-results .recipe-photo").Count), Slow);

        var search = router.FindComponent<SearchPage>();
        screen.Context.JSInterop.Setup<string>("getActivitiesFromTagFeed", _ => true).SetException(new JSException("offline"));
        // While the tag feed read throws, OnLoadMoreFeed throws with it. The next call, answered
        // by a fresh FeedReads, must still load the following page.
        await Assert.ThrowsAsync<JSException>(() => search.InvokeAsync(search.Instance.OnLoadMoreFeed));
        screen.Context.JSInterop.AddInvocationHandler(new FeedReads(screen));
        await search.InvokeAsync(search.Instance.OnLoadMoreFeed);
        // Other tests' recipes may share the filter's feed, so the next page is at least this test's 21st.
        router.WaitForAssertion(() => Assert.True(router.FindAll(".recipe-results .recipe-photo").Count > 20), Slow);
    }

    [Fact]
    public async Task Notifications_show_the_dot_every_kind_of_row_with_its_age_and_a_live_one_toasts_and_lights_the_dots()
    {
        var me = await TestApi.CreateVerifiedUserAsync("me");
        var friend = await TestApi.CreateVerifiedUserAsync("friend");
        // The friend makes a grocery list with id week, the one the share call below names.
        using (var api = await ApiAsync(friend))
        {
            (await api.PostAsJsonAsync("api/syncgroceries", new { groceryList = new { id = "week", name = "Week" }, timestamp = 1 })).EnsureSuccessStatusCode();
            // Each of the four calls gives the user one notification: follow, granting log
            // sharing, removing it, and sharing the grocery list.
            foreach (var path in new[] { "follow/", "logplanssharepermissions/", "logplansremovepermissions/", "share/" })
            {
                (await api.GetAsync($"api/{path}{me.Username}{(path == "share/" ? "/week" : "")}")).EnsureSuccessStatusCode();
            }
        }
        using var screen = NewScreen();
        var router = await screen.StartSignedInAsync(me);

        router.WaitForElement(".header__bell-notification", Slow);
        router.Find(".header__bell").Click();
        // Opening the bell lists four rows, and the messages come newest first, the reverse order
        // of the calls above.
        router.WaitForAssertion(() => Assert.Equal(4, router.FindAll(".notification-item__timespan").Count), Slow);
        Assert.Equal(
            new[] { "shared groceries", "stopped sharing logs", "is sharing logs", "followed you" }.Select(m => $"{friend.Username} {m}"),
            router.FindAll(".notification__message").Select(m => m.TextContent.Trim()));
        // Every age reads in seconds only, because the rows were made moments before.
        Assert.All(router.FindAll(".notification-item__timespan"), t => Assert.Matches("^[0-9]+s$", t.TextContent));
        // All four rows carry the primary colour, so all were unseen when read. Once the list has
        // been opened, the bell's dot is gone.
        Assert.Equal(4, router.FindAll(".notification-item[style*='--primary']").Count);
        Assert.Contains("Looks like you are all caught up!", router.Markup);
        Assert.Empty(router.FindAll(".header__bell-notification"));

        // From the search tab, a live follow shows the toast and lights both the home tab dot and
        // the bell dot.
        router.FindAll(".nav-footer-item")[1].Click();
        await LiveNotificationAsync(router, "follow", friend.Username);
        router.WaitForAssertion(() => Assert.Equal($"{friend.Username} followed you", router.Find(".notification-container").TextContent), Slow);
        Assert.NotNull(router.Find(".home-dot"));
        Assert.NotNull(router.Find(".header__bell-notification"));
    }

    [Fact]
    public async Task Notifications_load_the_next_page_after_a_failed_scroll_and_a_failed_live_reload_is_logged()
    {
        var me = await TestApi.CreateVerifiedUserAsync("me");
        using (var api = await ApiAsync(await TestApi.CreateVerifiedUserAsync("friend")))
        {
            (await api.PostAsJsonAsync("api/syncgroceries", new { groceryList = new { id = "week", name = "Week" }, timestamp = 1 })).EnsureSuccessStatusCode();
            // Twenty-one shares give twenty-one notifications, one past the first page of twenty.
            for (var i = 0; i < 21; i++)
            {
                (await api.GetAsync($"api/share/{me.Username}/week")).EnsureSuccessStatusCode();
            }
        }
        using var screen = NewScreen();
        var router = await screen.StartSignedInAsync(me);
        router.WaitForElement(".header__bell-notification", Slow);
        router.Find(".header__bell").Click();
        router.WaitForAssertion(() => Assert.Equal(20, router.FindAll(".notification-item__timespan").Count), Slow);

        var page = router.FindComponent<HomeNotificationsPage>();
        screen.Context.JSInterop.Setup<string>("getActivitiesFromNotificationFeed", _ => true).SetException(new JSException("offline"));
        await Assert.ThrowsAsync<JSException>(() => page.InvokeAsync(page.Instance.OnLoadMoreFeed));
        screen.Context.JSInterop.AddInvocationHandler(new FeedReads(screen));
        await page.InvokeAsync(page.Instance.OnLoadMoreFeed);
        router.WaitForAssertion(() => Assert.Equal(21, router.FindAll(".notification-item__timespan").Count), Slow);

        // A live notification reloads the list; that read fails and is logged.
        screen.Context.JSInterop.Setup<string>("getActivitiesFromNotificationFeed", _ => true).SetException(new JSException("notifications offline"));
        await LiveNotificationAsync(router, "follow", "someone");
        // Waits until the error text has been printed exactly once.
        await WaitUntilAsync(() => Task.FromResult(TestApi.Printed("notifications offline") == 1));
    }

    [Fact]
    public async Task Viewed_notifications_are_marked_seen_so_only_a_new_one_brings_the_dot_back_at_start()
    {
        var me = await TestApi.CreateVerifiedUserAsync("me");
        // One app data directory serves all three screens, as one phone started three times.
        var phone = TestPhone.NewAppDataDirectory();
        using (var screen = NewScreen(phone))
        {
            var router = await screen.StartSignedInAsync(me);
            router.Find(".header__bell").Click();
            // The first visit sees no notifications, so the dot on the later starts depends only
            // on the follow below.
            router.WaitForAssertion(() => Assert.Contains("No notifications", router.Markup), Slow);
        }
        using (var fan = await ApiAsync(await TestApi.CreateVerifiedUserAsync("fan")))
        {
            (await fan.GetAsync($"api/follow/{me.Username}")).EnsureSuccessStatusCode();
        }

        // On the first start after the follow, the dot shows and the row is unseen; opening the
        // list marks it seen. The second start therefore shows neither.
        foreach (var unseen in new[] { true, false })
        {
            using var screen = NewScreen(phone);
            var router = screen.Start();
            // The dot depends on the notification read, so the test waits for that JS call. The
            // short delay then gives its result time to render.
            router.WaitForAssertion(() => Assert.Contains(screen.Context.JSInterop.Invocations, i => i.Identifier == "getActivitiesFromNotificationFeed"), Slow);
            await Task.Delay(500);
            Assert.Equal(unseen, router.FindAll(".header__bell-notification").Count == 1);
            router.Find(".header__bell").Click();
            router.WaitForElement(".notification-item__timespan", Slow);
            Assert.Equal(unseen, router.FindAll(".notification-item[style*='--primary']").Count == 1);
        }
    }

    [Theory]
    [InlineData("logpermissionsgranted", " is sharing logs")]
    [InlineData("logpermissionsrevoked", " stopped sharing logs")]
    [InlineData("sharegrocery", " shared groceries")]
    [InlineData("post", null)]
    public async Task A_live_notification_toasts_what_its_verb_tells_and_log_sharing_verbs_drop_the_log_permissions(string verb, string message)
    {
        using var screen = NewScreen();
        var router = await screen.StartSignedInAsync(await TestApi.CreateVerifiedUserAsync());
        var days = screen.Get<IDaySelectionService>();
        // LogPermissions is given a non-null value first, so a null afterwards shows the event
        // cleared it.
        days.LogPermissions = new LogPermissions();

        await LiveNotificationAsync(router, verb, "someone");

        router.WaitForElement(".header__bell-notification", Slow);
        // The post verb has no message, so its toast is empty, yet the bell dot shows for every
        // verb in the theory.
        Assert.Equal(message == null ? "" : "someone" + message, router.Find(".notification-container").TextContent);
        // Only the two verbs starting with logpermissions clear the log permissions.
        Assert.Equal(verb.StartsWith("logpermissions"), days.LogPermissions == null);
    }

    [Fact]
    public async Task Resume_syncs_again_so_what_another_phone_changed_is_served()
    {
        var user = await TestApi.CreateVerifiedUserAsync();
        using var screen = NewScreen();
        await screen.StartSignedInAsync(user);
        var messenger = screen.Get<MauiMessenger>();
        // Each sync replaces TimestampTask. Keeping the one from start lets the wait below tell
        // when a new sync has finished.
        var started = messenger.TimestampTask;
        await started;
        var window = OpenWindow(screen);
        // Another client changes the log goals with timestamp 42, which the resumed sync must
        // bring back.
        using (var otherPhone = await ApiAsync(user))
        {
            (await otherPhone.PostAsJsonAsync("api/syncloggoals", new { lookUp = new Dictionary<string, double> { { "calories", 1800 } }, timestamp = 42 })).EnsureSuccessStatusCode();
        }

        // The page shown again: the phone host raises Resumed on the main thread.
        window.Dispatcher.Dispatch(() => ((IWindow)window).Resumed());

        // Waits for a different, successfully completed timestamp task, then checks its timestamp
        // and that the service now serves the 1800 calorie goal.
        await WaitUntilAsync(() => Task.FromResult(messenger.TimestampTask != started && messenger.TimestampTask.IsCompletedSuccessfully));
        Assert.Equal(42, messenger.TimestampTask.Result.LogGoalsTimestamp);
        Assert.Equal(1800, (await screen.Get<IValtaVanService>().GetLogGoalsAsync()).LookUp[NutrientType.Calories]);
    }

    // A resume that fails (here the notification check: the stand-in shows no page to read the feed) is logged,
    // and the failure does not reach the main thread, where a phone would close the app.
    [Fact]
    public async Task A_failed_resume_is_logged_and_the_app_stays_open()
    {
        var user = await TestApi.CreateVerifiedUserAsync();
        using var screen = NewScreen();
        await screen.StartSignedInAsync(user);
        var window = OpenWindow(screen);

        // Console.Error is captured while the resume runs. The resume counts as logged once the
        // message tagged with the username is printed, and no unhandled exception line may appear.
        var unhandled = await UnhandledOnMainThreadAsync(async () =>
        {
            window.Dispatcher.Dispatch(() => ((IWindow)window).Resumed());
            await WaitUntilAsync(() => Task.FromResult(TestApi.Printed($"From On Window Resumed ({user.Username}") == 1));
        });

        Assert.Empty(unhandled);
    }

    // A camera reports a barcode on several frames before detecting stops: the scanner takes it once (taking it again
    // would pop a modal page that is already gone, on the main thread, where a phone would close the app).
    [Fact]
    public async Task A_barcode_seen_on_consecutive_frames_is_taken_once()
    {
        using var screen = NewScreen();
        var router = await screen.StartSignedInAsync(await TestApi.CreateVerifiedUserAsync());
        OpenWindow(screen);
        var scanner = await OpenScannerAsync(screen, router);
        var camera = ((Grid)scanner.Content).Children.OfType<CameraBarcodeReaderView>().Single();
        // The event's backing delegate is read by reflection, so frames can be raised directly
        // without a camera; the field bears the event's name.
        var frames = (EventHandler<BarcodeDetectionEventArgs>)typeof(CameraBarcodeReaderView)
            .GetField(nameof(CameraBarcodeReaderView.BarcodesDetected), BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(camera);

        var unhandled = await UnhandledOnMainThreadAsync(async () =>
        {
            // Both frames are raised back to back in one dispatch, so the second arrives before
            // the first has been handled.
            scanner.Dispatcher.Dispatch(() =>
            {
                frames(camera, new BarcodeDetectionEventArgs([new BarcodeResult("016000275270")]));
                frames(camera, new BarcodeDetectionEventArgs([new BarcodeResult("016000275270")]));
            });
            router.WaitForAssertion(() => Assert.Contains("Cheerios", router.Markup), Slow);
        });

        Assert.Empty(unhandled);
        // The scanner's modal page is gone and nothing else is left pushed.
        Assert.Empty(screen.App.MainPage!.Navigation.ModalStack);
    }

    [Theory]
    [InlineData("016000275270", "Cheerios")]
    [InlineData("000000000000", "The barcode scanned was not found in the food database.")]
    [InlineData(null, null)]
    public async Task Scan_from_the_log_adds_a_known_food_reports_an_unknown_code_and_Cancel_adds_nothing(string barcode, string shown)
    {
        using var screen = NewScreen();
        var router = await screen.StartSignedInAsync(await TestApi.CreateVerifiedUserAsync());
        OpenWindow(screen);

        // VALTAVAN_CAMERA_BARCODE sets the code the camera reports. With null no code is set, and
        // the test closes the scanner with Cancel instead.
        await WithSettingAsync("VALTAVAN_CAMERA_BARCODE", barcode, async () =>
        {
            var scanner = await OpenScannerAsync(screen, router);
            if (barcode == null)
            {
                // Cancel sits in a Layout inside the page's Grid. SendClicked is dispatched to the
                // scanner's dispatcher as a tap would be.
                var cancel = ((Layout)((Grid)scanner.Content).Children.OfType<Layout>().Single()).Children.OfType<Button>().Single(b => b.Text == "Cancel");
                scanner.Dispatcher.Dispatch(((IButtonController)cancel).SendClicked);
                await WaitUntilAsync(() => Task.FromResult(screen.App.MainPage!.Navigation.ModalStack.Count == 0));
                return;
            }
            router.WaitForAssertion(() => Assert.Contains(shown, router.Markup), Slow);
            // An unknown code shows its message without a plus button, so FirstOrDefault leaves
            // nothing to click.
            router.FindAll(".plus-button").FirstOrDefault()?.Click();
        });

        Assert.Empty(screen.App.MainPage!.Navigation.ModalStack);
        // Only the known code ends up in the meal; the unknown code and Cancel add nothing.
        router.WaitForAssertion(() => Assert.Equal(shown == "Cheerios", router.Find(".body__meal").TextContent.Contains("Cheerios")), Slow);
    }

    [Theory]
    [InlineData("0.9", true)]
    [InlineData("1.0", false)]
    public async Task An_app_older_than_the_required_version_opens_the_outdated_page_without_the_tab_bar(string version, bool outdated)
    {
        var user = await TestApi.CreateVerifiedUserAsync();
        var phone = TestPhone.NewAppDataDirectory();
        // A first start signs the user in on this phone, so the later start opens signed in.
        using (var first = NewScreen(phone))
        {
            await first.StartSignedInAsync(user);
        }

        await WithSettingAsync("VALTAVAN_APP_VERSION", version, async () =>
        {
            using var screen = NewScreen(phone);
            var router = screen.Start();
            // The notification check follows a passed version check.
            router.WaitForAssertion(() => Assert.True(screen.Navigation.Uri.EndsWith("/outdated/version")
                || screen.Context.JSInterop.Invocations.Any(i => i.Identifier == "getActivitiesFromNotificationFeed")), Slow);
            // 0.9 is below the required 1.0 shown on the page and lands on the outdated route; 1.0
            // passes on to the notification check.
            Assert.Equal(outdated, screen.Navigation.Uri.EndsWith("/outdated/version"));
            if (outdated)
            {
                // Whitespace is collapsed so the messages compare the same however the markup
                // wraps them.
                router.WaitForAssertion(() => Assert.Equal(new[] { "New Version: 1.0", $"Your Version: {version}" },
                    router.FindAll(".container__message").Take(2).Select(m => Regex.Replace(m.TextContent, @"\s+", " ").Trim())), Slow);
                Assert.Empty(router.FindAll(".nav-footer"));
            }
        });
    }

    private static async Task<ContentPage> OpenScannerAsync(AppScreen screen, IRenderedComponent<RouterMobile> router)
    {
        // On the phone the web view renders on the main thread, where the scanner calls back; bUnit renders on a
        // dispatcher of its own, so the call back is handed to it.
        var messenger = screen.Get<MauiMessenger>();
        var startScanner = messenger.StartupBarcodeScanningAsyncFunc;
        // The existing function is kept and wrapped. Scanning starts as before, but each code
        // reaches onBarcode through router.InvokeAsync.
        messenger.StartupBarcodeScanningAsyncFunc = onBarcode => startScanner(code => router.InvokeAsync(() => onBarcode(code)));
        // The third footer item is the log tab. Its add-food button opens the add page, whose last
        // div reading Scan starts the scanner.
        router.FindAll(".nav-footer-item")[2].Click();
        router.WaitForElement(".addfood-button", Slow).Click();
        router.WaitForAssertion(() => router.FindAll("div").Last(d => d.TextContent == "Scan").Click(), Slow);
        // The scanner is the single modal page pushed, and it is returned for the test to drive.
        await WaitUntilAsync(() => Task.FromResult(screen.App.MainPage!.Navigation.ModalStack.Count == 1));
        return (ContentPage)screen.App.MainPage!.Navigation.ModalStack[0];
    }

    // What reached the phone's main thread unhandled (a phone closes the app there) while the action ran, and shortly after.
    private static async Task<string> UnhandledOnMainThreadAsync(Func<Task> action)
    {
        // Console.Error is swapped for a StringWriter and restored in finally, even if the action
        // throws.
        var stderr = Console.Error;
        using var errors = new StringWriter();
        Console.SetError(errors);
        try
        {
            await action();
            // The extra half second catches failures raised just after the action ends.
            await Task.Delay(500);
        }
        finally
        {
            Console.SetError(stderr);
        }

        // Only lines mentioning an unhandled exception are kept, so an empty string means none
        // reached the main thread.
        return string.Join("\n", errors.ToString().Split('\n').Where(l => l.Contains("unhandled exception")));
    }

    /// <summary>
    /// Polls up to 100 times, 100 ms apart (about ten seconds), and stops at the first true. The
    /// final assert checks once more, so a timeout fails the test.
    /// </summary>
    private static async Task WaitUntilAsync(Func<Task<bool>> condition)
    {
        for (var i = 0; i < 100 && !await condition(); i++)
        {
            await Task.Delay(100);
        }

        Assert.True(await condition());
    }
}
