/*
 * Drives the app's log tab through bUnit against the test API. It covers adding foods, recipes and
 * meals, changing amounts, moving between days, importing and copying days, templates, grocery
 * lists, nutrition labels, goals, and log sharing between users. Every test starts from
 * OpenLogTabAsync, which creates the App, signs a user in and opens the third footer tab. The
 * helpers below then click and type as a user would and wait up to 30 seconds. A new AppScreen for
 * the same user acts as a second phone or a restart, so what it shows must have been saved.
 * FoodSearch takes over the food search service where a test must decide when or how a search
 * answers.
 */
using IElement = AngleSharp.Dom.IElement;
using System.Globalization;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using ValtaVan.Mobile;
using ValtaVan.Mobile.Services.Interfaces;
using ValtaVan.Models.FoodApi;
using ValtaVan.UILibrary.Models;
using ValtaVan.UILibrary.Components.UI.Footer;
using ValtaVan.UILibrary.Services;
using ValtaVan.UILibrary.Services.Interfaces;
using Xunit;

namespace ValtaVan.Tests.Jobs;

public class LogJobTests
{
    // The phone creates the App (which wires the messenger) before the web view shows RouterMobile.
    // A food search given here answers the add page's searches in place of the API's.
    private static async Task<(AppScreen Screen, IRenderedComponent<RouterMobile> Router)> OpenLogTabAsync((string Username, string Email, string Password) user, INutritionixService foods = null)
    {
        // Each call builds a fresh screen, so two calls for one user are two separate app
        // instances.
        var screen = new AppScreen();
        // A foods service, when given, is registered before any service is resolved. As the later
        // registration it is the one the add page's searches reach.
        if (foods != null) screen.Context.Services.AddSingleton(foods);
        screen.Get<Microsoft.Maui.IApplication>();
        var router = await screen.StartSignedInAsync(user);
        router.FindAll(".nav-footer-item")[2].Click();
        // Rendered meal titles mean the day's log has loaded.
        Wait(router, () => Assert.NotEmpty(router.FindAll(".meal-title__title")));
        return (screen, router);
    }

    private static void Wait(IRenderedComponent<RouterMobile> router, Action assertion)
        => router.WaitForAssertion(assertion, TimeSpan.FromSeconds(30));

    /// <summary>
    /// Returns the first match inside an open popup that has no hidden ancestor. Closest also tests
    /// the element itself, so a hidden match is skipped too. With no selector the query is
    /// ".popup-wrapper:not([hidden])", and the open popup itself is returned.
    /// </summary>
    private static IElement Visible(IRenderedComponent<RouterMobile> router, string selector = "")
        => router.FindAll($".popup-wrapper:not([hidden]) {selector}".Trim()).First(e => e.Closest("[hidden]") == null);

    private static string LogBody(IRenderedComponent<RouterMobile> router) => router.Find("#editMealPlanBody").TextContent;

    // The meal's "+", a search in Food Lookup, the row's "Add Food", then back to the log.
    // Awaiting the click awaits the whole add, including the log's save and its post to the server.
    private static async Task AddFoodAsync(IRenderedComponent<RouterMobile> router, int meal, string query)
    {
        // meal is the zero-based meal index, where 0 is Breakfast in the default order Breakfast,
        // Lunch, Dinner, Snack.
        router.FindAll(".addfood-button")[meal].Click();
        Wait(router, () => router.Find("input[type=search]"));
        await Type(router, () => router.Find("input[type=search]"), query);
        Wait(router, () => Assert.NotEmpty(router.FindAll(".common-branded-row")));
        // Only the first row whose name equals the query exactly is added, so the query must be a
        // name the search returns as is.
        await router.FindAll(".common-branded-row").First(r => r.QuerySelector(".common-branded__name")!.TextContent == query).QuerySelector(".add-button")!.ClickAsync(new());
        router.Find(".back-button").Click();
        // Back on the log, the food's name in the body confirms the add.
        Wait(router, () => Assert.Contains(query, LogBody(router)));
    }

    /// <summary>
    /// Picks the first dropdown item whose text starts with the given words. The item reacts to
    /// mouse down, not click.
    /// </summary>
    private static void Menu(IRenderedComponent<RouterMobile> router, string item)
        => router.FindAll(".dropdown-button").First(b => b.TextContent.StartsWith(item)).MouseDown();

    // Text typed into an input, key by key as far as the page is concerned: input, then key up. Both on the
    // renderer's thread, so a page still loading cannot re-render between finding the input and typing.
    private static Task Type(IRenderedComponent<RouterMobile> router, Func<IElement> input, string text)
        => router.InvokeAsync(() =>
        {
            input().Input(text);
            input().KeyUp(Key.Enter);
        });

    // The serving input of the label page on top.
    private static async Task TypeAmountAsync(IRenderedComponent<RouterMobile> router, string amount)
    {
        Wait(router, () => Visible(router, ".serving-container input"));
        await Type(router, () => Visible(router, ".serving-container input"), amount);
    }

    private static async Task AddMealAsync(IRenderedComponent<RouterMobile> router, string name)
    {
        // The name is typed into the modal, and its button confirms it. A blank name leaves the
        // modal open with an error.
        router.Find(".addmeal-button").Click();
        await Type(router, () => router.Find(".modal-content input"), name);
        await router.Find(".modal-content button").ClickAsync(new());
    }

    private static string Title(IRenderedComponent<RouterMobile> router) => router.Find(".log-header__date").TextContent;

    /// <summary>
    /// Moves one day per step: a negative count clicks the left chevron, a positive one the right.
    /// Each step waits for the title to change and the body to reappear before the next click. For
    /// example, -1 makes one left click to yesterday, and 0 makes none.
    /// </summary>
    private static void Day(IRenderedComponent<RouterMobile> router, int days)
    {
        for (var i = 0; i < Math.Abs(days); i++)
        {
            var title = Title(router);
            router.FindAll(".log-header__top-arrow")[days < 0 ? 0 : 1].Click();
            Wait(router, () => Assert.NotEqual(title, Title(router)));
            Wait(router, () => router.Find("#editMealPlanBody"));
        }
    }

    // The date title opens the month calendar; its left arrow goes back a month.
    private static void OpenCalendarMonthsBack(IRenderedComponent<RouterMobile> router, int months)
    {
        router.Find(".log-header__date").Click();
        // Each click of the calendar popup's visible arrow steps one month back. The click sits
        // inside Wait, so it is retried until the calendar has rendered.
        for (var i = 0; i < months; i++)
        {
            Wait(router, () => Visible(router, ".log-header__top-arrow").Click());
        }
    }

    // The avatar opens "View Friends Logs"; "Manage Sharing", then "Share Logs" and a search for the friend.
    private static async Task ShareLogWithAsync(IRenderedComponent<RouterMobile> router, string friend)
    {
        // The last top button of the header is the avatar.
        router.FindAll(".log-header__top-button").Last().Click();
        Wait(router, () => Visible(router, ".log-permissions__share-button").Click());
        Wait(router, () => Visible(router, ".share-with-friends-button").Click());
        Wait(router, () => Visible(router, "input[type=search]"));
        // The friend's name is typed on the renderer's thread. The matching user is then picked
        // and must appear in the sharing section.
        await router.InvokeAsync(() => Visible(router, "input[type=search]").Input(friend));
        Wait(router, () => Assert.Contains(friend, Visible(router, ".usernames").TextContent));
        await Visible(router, ".usernames__item").ClickAsync(new());
        Wait(router, () => Assert.Contains(friend, Visible(router, ".log-permissions__section").TextContent));
    }

    // Rows of Edit Goals: fat, carbs, protein, vitamin D, sodium, added sugars, fiber, ...
    private static IElement GoalInput(IRenderedComponent<RouterMobile> router, int row)
        => Visible(router).QuerySelectorAll(".edit-goals-body__row input")[row];

    // A logged food, the nutrition header's label, then the pencil of its goal progress.
    private static async Task OpenEditGoalsAsync(IRenderedComponent<RouterMobile> router)
    {
        // A food is logged first, because the nutrition header, and with it the label, shows only
        // when the day has food.
        await AddFoodAsync(router, 0, "egg");
        router.Find(".nutrition-header").Click();
        Wait(router, () => Visible(router, ".goals-preview__title-icon").Click());
        // The goal inputs are filled once the stored goals load; a value in row 2 marks that
        // point.
        Wait(router, () => Assert.NotNull(GoalInput(router, 2).GetAttribute("value")));
    }

    [Fact]
    public async Task Logging_a_food_shows_it_in_its_meal_and_another_phone_of_the_user_gets_it()
    {
        var user = await TestApi.CreateVerifiedUserAsync();
        var (screen, router) = await OpenLogTabAsync(user);
        using (screen)
        {
            await AddFoodAsync(router, 0, "egg");
            Assert.NotEmpty(router.FindAll(".nutrition-header"));
            // A second egg in the same meal makes one item of 2 large, not two items.
            await AddFoodAsync(router, 0, "egg");
            Assert.Contains("egg 2 large", router.FindAll(".body__meal")[0].TextContent.Replace("\n", " "));

            // In Lunch, the first recent food opens its label, where 3 is typed before adding.
            router.FindAll(".addfood-button")[1].Click();
            Wait(router, () => Visible(router, ".recent-row__description").Click());
            await TypeAmountAsync(router, "3");
            await Visible(router, ".plus-button").ClickAsync(new());
            router.Find(".back-button").Click();
            Wait(router, () => Assert.Contains("3 large", router.FindAll(".body__meal")[1].TextContent));
        }

        // A second screen for the same user loads the log afresh. Lunch has 3 large and Breakfast
        // a single merged row.
        var (other, otherRouter) = await OpenLogTabAsync(user);
        using var _ = other;
        Wait(otherRouter, () => Assert.Contains("3 large", otherRouter.FindAll(".body__meal")[1].TextContent));
        Assert.Single(otherRouter.FindAll(".body__meal")[0].QuerySelectorAll(".macro-row"));
    }

    // A branded result opens the add page, whose serving box shows the serving and, for another unit, that
    // unit's amount; My Foods adds a custom food at once.
    [Fact]
    public async Task The_add_page_logs_a_branded_food_in_another_unit_and_my_foods_add_at_once()
    {
        var user = await TestApi.CreateVerifiedUserAsync();
        var (screen, router) = await OpenLogTabAsync(user);
        using var _ = screen;
        var trailMix = new ValtaVan.UILibrary.Models.FoodViewItem { Name = "Trail mix", UnitName = "cup", UnitAmount = 1 };
        // A custom food created through the service. Null means no error, and the food then
        // appears under My Foods.
        Assert.Null(await screen.Get<IValtaVanService>().CreateFood(trailMix));

        router.FindAll(".addfood-button")[0].Click();
        Wait(router, () => router.Find("input[type=search]"));
        await Type(router, () => router.Find("input[type=search]"), "cheerios");
        Wait(router, () => Visible(router, ".common-branded__details").Click());
        // The branded item's default serving shows first. Switching the unit to g converts the
        // amount shown, and 30 g is then typed and added.
        Wait(router, () => Assert.Equal("1.5", Visible(router, ".serving-container input").GetAttribute("value")));
        Visible(router, ".serving-container .button-style").Click();
        await Visible(router).QuerySelectorAll(".dropdown-button").First(b => b.TextContent == "g").MouseDownAsync(new());
        Wait(router, () => Assert.Equal("39", Visible(router, ".serving-container input").GetAttribute("value")));
        await TypeAmountAsync(router, "30");
        await Visible(router, ".plus-button").ClickAsync(new());

        // The search box's button leads back to the tabs, where My Foods adds Trail mix with one
        // tap and no label page.
        await Visible(router, ".search button").ClickAsync(new());
        Wait(router, () => Visible(router).QuerySelectorAll(".tabs > div").First(t => t.TextContent == "My Foods").Click());
        Wait(router, () => Assert.Contains("Trail mix", Visible(router, ".my-row").TextContent));
        await Visible(router, ".my-row .plus-button").ClickAsync(new());
        router.Find(".back-button").Click();
        // Line breaks and double spaces are stripped so the name, brand and amount compare as one
        // string.
        Wait(router, () => Assert.Contains("Cheerios, General Mills30 g", LogBody(router).Replace("\n", "").Replace("  ", "")));
        Assert.Contains("Trail mix 1 cup", LogBody(router).Replace("\n", " "));
    }

    [Fact]
    public async Task The_chevrons_the_week_strip_and_the_month_calendar_pick_the_day_shown()
    {
        var user = await TestApi.CreateVerifiedUserAsync();
        var (screen, router) = await OpenLogTabAsync(user);
        using var _ = screen;
        var today = DateTime.Now;
        // The log opens on today, and the week strip holds seven days.
        Assert.Equal(today.ToString("ddd, MMM d"), Title(router));
        Assert.Equal(7, router.FindAll(".log-header__top-dates > .log-header__top-button .log-header__top-day").Count);

        // Found and clicked on the renderer's thread: the day still loading re-renders the strip.
        await router.InvokeAsync(() => router.FindAll(".log-header__top-arrow")[1].Click());
        Wait(router, () => Assert.Equal(today.AddDays(1).ToString("ddd, MMM d"), Title(router)));
        // Clicking today's number in the strip returns from tomorrow to today.
        await router.InvokeAsync(() => router.FindAll(".log-header__top-date").First(d => d.TextContent == today.Day.ToString()).ParentElement!.Click());
        Wait(router, () => Assert.Equal(today.ToString("ddd, MMM d"), Title(router)));

        router.Find(".log-header__date").Click();
        Wait(router, () => router.Find(".calendar"));
        // Day 1 in the month calendar selects the first of the current month, and the logger
        // service reports the same date.
        await router.InvokeAsync(() => router.FindAll(".calendar__item-container").First(d => d.TextContent.Trim() == "1").Click());
        var first = new DateTime(today.Year, today.Month, 1);
        Wait(router, () => Assert.Equal(first.ToString("ddd, MMM d"), Title(router)));
        Assert.Equal(first, screen.Get<IFoodLoggerService>().GetDaySelected());
    }

    [Fact]
    public async Task A_logged_item_s_amount_is_changed_on_its_label_and_deleting_it_empties_the_meal()
    {
        var user = await TestApi.CreateVerifiedUserAsync();
        var (screen, router) = await OpenLogTabAsync(user);
        using (screen)
        {
            await AddFoodAsync(router, 0, "egg");
            // The item's info opens its label. Typing 2 and going back changes the logged amount.
            router.Find(".macro-row__info").Click();
            await TypeAmountAsync(router, "2");
            await router.Find(".module-header__back-button").ClickAsync(new());
            Wait(router, () => Assert.Contains("2 large", LogBody(router)));
            Assert.Contains("143 cal", LogBody(router));
        }

        (screen, router) = await OpenLogTabAsync(user);
        // A fresh screen shows the saved amount. Deleting the item removes it and the nutrition
        // header, which shows only when the day has food.
        using (screen)
        {
            Wait(router, () => Assert.Contains("2 large", LogBody(router)));
            await router.Find(".delete-button__container").ClickAsync(new());
            Assert.DoesNotContain("egg", LogBody(router));
            Assert.Empty(router.FindAll(".nutrition-header"));
        }

        (screen, router) = await OpenLogTabAsync(user);
        // A third screen confirms the deletion was saved.
        using (screen)
        {
            Assert.DoesNotContain("egg", LogBody(router));
        }
    }

    [Fact]
    public async Task Add_additional_meal_adds_a_named_meal_and_refuses_a_blank_name()
    {
        var user = await TestApi.CreateVerifiedUserAsync();
        var (screen, router) = await OpenLogTabAsync(user);
        using var _ = screen;
        await AddMealAsync(router, "");
        Wait(router, () => Assert.Contains("The meal name cannot be blank.", router.Find(".modal-content").TextContent));

        // The new meal follows the four default meals at index 4 and takes food like them.
        await AddMealAsync(router, "Second Breakfast");
        Wait(router, () => Assert.Equal(["Breakfast", "Lunch", "Dinner", "Snack", "Second Breakfast"], router.FindAll(".meal-title__title").Select(t => t.TextContent)));
        await AddFoodAsync(router, 4, "apple");
    }

    [Fact]
    public async Task Import_previous_day_merges_yesterday_into_today_by_meal()
    {
        var user = await TestApi.CreateVerifiedUserAsync();
        var (screen, router) = await OpenLogTabAsync(user);
        using var _ = screen;
        // Yesterday gets egg at Breakfast and pasta at Dinner; today gets egg at Breakfast.
        Day(router, -1);
        await AddFoodAsync(router, 0, "egg");
        await AddFoodAsync(router, 2, "pasta");
        Day(router, 1);
        await AddFoodAsync(router, 0, "egg");

        Menu(router, "Import Previous Day");
        Wait(router, () => router.Find(".import-button"));
        await router.Find(".import-button").ClickAsync(new());
        // The import merges by meal: pasta lands in Dinner, and the two Breakfast eggs join as 2
        // large.
        Wait(router, () => Assert.Contains("pasta", router.FindAll(".body__meal")[2].TextContent));
        Assert.Contains("2 large", router.FindAll(".body__meal")[0].TextContent);
    }

    [Fact]
    public async Task Save_as_template_publishes_the_day_on_the_profile_and_import_from_profile_brings_it_into_another_day()
    {
        var user = await TestApi.CreateVerifiedUserAsync();
        var (screen, router) = await OpenLogTabAsync(user);
        using var _ = screen;
        await AddFoodAsync(router, 1, "salmon");
        // The template is named after the day's title.
        var name = Title(router);
        Menu(router, "Import from Profile");
        // Before any save, Import from Profile reports no templates.
        Wait(router, () => Assert.Contains("You have no plan templates", Visible(router).TextContent));
        Visible(router, ".module-header__back-button").Click();

        // Saving switches to the Profile tab, which lists the template by its name.
        Menu(router, "Save as Template");
        Wait(router, () => Assert.Equal(TabType.Profile, screen.Get<IPageStackService>().CurrentTab));
        Wait(router, () => Assert.Contains(name, Visible(router).TextContent));

        router.FindAll(".nav-footer-item")[2].Click();
        Wait(router, () => Assert.Contains("salmon", LogBody(router)));
        // Saving the same day again still leaves a single plan, so the second save does not add
        // one.
        Menu(router, "Save as Template");
        Wait(router, () => Assert.Equal(TabType.Profile, screen.Get<IPageStackService>().CurrentTab));
        Assert.Single(await screen.Get<IValtaVanService>().GetOverviewPlans());

        router.FindAll(".nav-footer-item")[2].Click();
        Wait(router, () => Assert.Contains("salmon", LogBody(router)));
        // On the next day, the last element whose text is exactly the template's name is clicked,
        // bringing salmon into Lunch.
        Day(router, 1);
        Menu(router, "Import from Profile");
        Wait(router, () => Assert.Contains(name, Visible(router).TextContent));
        Visible(router).QuerySelectorAll("*").Last(e => e.TextContent == name).Click();
        Wait(router, () => Assert.Contains("salmon", router.FindAll(".body__meal")[1].TextContent));
    }

    [Fact]
    public async Task Create_grocery_list_turns_the_week_s_logs_into_a_list_on_the_groceries_tab()
    {
        var user = await TestApi.CreateVerifiedUserAsync();
        var (screen, router) = await OpenLogTabAsync(user);
        using var _ = screen;
        await AddFoodAsync(router, 0, "oatmeal");

        // The list is made twice from the same week, and the check after the loop still expects
        // one list.
        for (var i = 0; i < 2; i++)
        {
            router.FindAll(".nav-footer-item")[2].Click();
            Wait(router, () => Menu(router, "Create Grocery List"));
            Wait(router, () => router.Find(".import-button"));
            await router.Find(".import-button").ClickAsync(new());
            Wait(router, () => Assert.Contains("oatmeal", Visible(router).TextContent));
            Assert.Equal(TabType.Groceries, screen.Get<IPageStackService>().CurrentTab);
        }

        // (DayOfWeek + 6) % 7 counts the days since Monday: Sunday 0 gives 6 and Monday 1 gives 0.
        // For a Wednesday (3) it gives 2, so monday is two days back.
        var monday = DateTime.Now.AddDays(-(((int)DateTime.Now.DayOfWeek + 6) % 7));
        var lists = await screen.Get<IValtaVanService>().GetOverviewGroceryLists();
        // The single list is named for the Monday-to-Sunday span, with M/d/yy dates.
        Assert.Equal($"Log: {monday:M/d/yy} - {monday.AddDays(6):M/d/yy}", Assert.Single(lists).Name);
    }

    [Fact]
    public async Task The_nutrition_header_opens_the_day_s_label_with_goal_progress_and_a_meal_title_opens_the_meal_s_label()
    {
        var user = await TestApi.CreateVerifiedUserAsync();
        var (screen, router) = await OpenLogTabAsync(user);
        using var _ = screen;
        await AddFoodAsync(router, 0, "egg");

        router.Find(".nutrition-header").Click();
        Wait(router, () => Assert.Contains("Daily Goal Progress", Visible(router).TextContent));
        // The day's label shows goal progress as the amount eaten over the goal.
        Assert.Contains("72/2000", Visible(router).TextContent);
        Visible(router, ".goals-preview__expand").Click();
        // Expanding the preview shows twelve goal containers.
        Wait(router, () => Assert.Equal(12, Visible(router).QuerySelectorAll(".goal-container").Length));
        Visible(router, ".module-header__back-button").Click();
        Wait(router, () => Assert.NotEmpty(router.FindAll(".nav-footer")));

        // A meal's label has totals but no goal progress.
        router.FindAll(".meal-title__title")[0].Click();
        Wait(router, () => Assert.Contains("Breakfast", Visible(router, ".module-header__title").TextContent));
        Assert.DoesNotContain("Daily Goal Progress", Visible(router).TextContent);
        Assert.Contains("Total Calories", Visible(router).TextContent);

        // An empty meal has no calories to share out, so each calorie % is 0.
        Visible(router, ".module-header__back-button").Click();
        Wait(router, () => Assert.NotEmpty(router.FindAll(".nav-footer")));
        router.FindAll(".meal-title__title")[1].Click();
        Wait(router, () => Assert.Contains("Lunch", Visible(router, ".module-header__title").TextContent));
        Assert.Equal(["0 %", "0 %", "0 %"], Visible(router).QuerySelectorAll(".nutrient-row").Where(r => r.TextContent.Contains("Calorie %")).Select(r => r.QuerySelector(".nutrient-row__values")!.TextContent.Trim()));
    }

    [Fact]
    public async Task Swiping_the_header_switches_every_row_to_the_same_nutrient_group()
    {
        var user = await TestApi.CreateVerifiedUserAsync();
        var (screen, router) = await OpenLogTabAsync(user);
        using var _ = screen;
        await AddFoodAsync(router, 0, "egg");
        var header = router.FindComponent<ScrollableNutrientTotal>();

        // OnNutritionScrolling is called as a swipe of the header would call it. Center switches
        // every row to the group with sodium (Na), Right to the group with iron (Fe).
        await router.InvokeAsync(() => header.Instance.OnNutritionScrolling("Center"));
        Wait(router, () => Assert.Contains("Na:", router.Find(".macro-row__macros").TextContent));
        Assert.Contains("71 mg", router.Find(".body__meal__total").TextContent);
        await router.InvokeAsync(() => header.Instance.OnNutritionScrolling("Right"));
        Wait(router, () => Assert.Contains("Fe:", router.Find(".macro-row__macros").TextContent));
    }

    [Fact]
    public async Task Edit_goals_saves_new_goals_that_the_label_and_another_phone_show()
    {
        var user = await TestApi.CreateVerifiedUserAsync();
        var (screen, router) = await OpenLogTabAsync(user);
        using (screen)
        {
            await OpenEditGoalsAsync(router);
            // Row 2 is protein, which starts at 100.
            Assert.Equal("100", GoalInput(router, 2).GetAttribute("value"));
            await Type(router, () => GoalInput(router, 2), "150");
            await Visible(router, ".header__save").ClickAsync(new());
            // After saving, the label shows the new goal, and reopening Edit Goals reads 150 back.
            Wait(router, () => Assert.Contains("/150 g", Visible(router).TextContent));
            Visible(router, ".goals-preview__title-icon").Click();
            Wait(router, () => Assert.Equal("150", GoalInput(router, 2).GetAttribute("value")));
        }

        (screen, router) = await OpenLogTabAsync(user);
        // A new screen reads the goals through the log goal service, so they were saved for the
        // user.
        using (screen)
        {
            var goals = await screen.Get<ILogGoalService>().GetLogGoals(user.Username);
            Assert.Equal(150, goals.LookUp[ValtaVan.Models.FoodApi.NutrientType.Protein]);
        }
    }

    [Fact]
    public async Task Edit_goals_reads_a_typed_dot_as_the_decimal_point_where_the_phone_writes_a_comma()
    {
        var user = await TestApi.CreateVerifiedUserAsync();
        var (screen, router) = await OpenLogTabAsync(user);
        using var _ = screen;
        await OpenEditGoalsAsync(router);
        var culture = CultureInfo.CurrentCulture;
        // Only the typing runs under de-DE, whose decimal separator is a comma. The culture is
        // restored in finally, even if the typing throws.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            await Type(router, () => GoalInput(router, 2), "150.5");
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }

        // The stored 150.5 shows the typed dot was read as the decimal point.
        await Visible(router, ".header__save").ClickAsync(new());
        Assert.Equal(150.5, (await screen.Get<ILogGoalService>().GetLogGoals(user.Username)).LookUp[NutrientType.Protein]);
    }

    [Theory]
    [InlineData(6, "300", "Fiber cannot be greater than carbs.")]
    [InlineData(5, "300", "Add sugars cannot be greater than carbs.")]
    [InlineData(4, "123456", "No values can be more than 5 digits")]
    public async Task Edit_goals_refuses_goals_that_do_not_add_up(int row, string value, string message)
    {
        var user = await TestApi.CreateVerifiedUserAsync();
        var (screen, router) = await OpenLogTabAsync(user);
        using var _ = screen;
        await OpenEditGoalsAsync(router);
        // Rows 6 and 5, fiber and added sugars, are each set above carbs, and row 4 gets six
        // digits. Each one is refused with its own message.
        await Type(router, () => GoalInput(router, row), value);
        await Visible(router, ".header__save").ClickAsync(new());

        Wait(router, () => Assert.Equal(message, Visible(router, ".goals-error").TextContent));
        // The stored protein goal is still 100, so nothing was saved.
        Assert.Equal(100, (await screen.Get<IValtaVanService>().GetLogGoalsAsync())!.LookUp[ValtaVan.Models.FoodApi.NutrientType.Protein]);
    }

    [Fact]
    public async Task Clearing_the_food_search_while_it_runs_keeps_the_history_and_drops_the_late_results()
    {
        var user = await TestApi.CreateVerifiedUserAsync();
        // The search answer stays pending until the test completes it.
        var results = new TaskCompletionSource<TypeAheadResponse>();
        var foods = new FoodSearch(results.Task);
        var (screen, router) = await OpenLogTabAsync(user, foods);
        using var _ = screen;
        router.FindAll(".addfood-button")[0].Click();
        Wait(router, () => router.Find("input[type=search]"));
        await Type(router, () => router.Find("input[type=search]"), "egg");
        // Waits until the search has actually been asked, then clears the box before the answer
        // arrives.
        await foods.Searched.Task.WaitAsync(TimeSpan.FromSeconds(30));
        await Visible(router, ".search button").ClickAsync(new());
        // The late answer arrives after the clear. The empty InvokeAsync lets the renderer finish
        // what the answer set off before the checks.
        results.SetResult(new TypeAheadResponse { Common = [new TypeAheadCommon { FoodName = "egg", ServingUnit = "large", ServingQty = 1 }] });
        await router.InvokeAsync(() => { });
        Assert.Contains("History", Visible(router).TextContent);
        // History stays on screen and none of the late rows appear.
        Assert.Empty(router.FindAll(".common-branded-row"));
    }

    [Fact]
    public async Task A_food_search_that_fails_shows_the_error_message_and_the_app_goes_on()
    {
        var user = await TestApi.CreateVerifiedUserAsync();
        // Every search fails with an HttpRequestException.
        var (screen, router) = await OpenLogTabAsync(user, new FoodSearch(Task.FromException<TypeAheadResponse>(new HttpRequestException("No network"))));
        using var _ = screen;
        router.FindAll(".addfood-button")[0].Click();
        Wait(router, () => router.Find("input[type=search]"));
        await Type(router, () => router.Find("input[type=search]"), "egg");
        Wait(router, () => Assert.Contains("Opps, looks like something went wrong.", router.Markup));
    }

    // The food search, answering every query with the given task; a food's own lookups are not used.
    private sealed class FoodSearch(Task<TypeAheadResponse> answer) : INutritionixService
    {
        /// <summary>
        /// Completed by the first search. TrySetResult lets later searches pass without throwing,
        /// and continuations run asynchronously, so a test awaiting this does not run inside
        /// SearchAsync.
        /// </summary>
        public TaskCompletionSource Searched { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public Task<TypeAheadResponse> SearchAsync(TypeAheadRequest request)
        {
            Searched.TrySetResult();
            return answer;
        }

        /// <summary>
        /// These lookups throw if called; the tests that use FoodSearch never open a food's label.
        /// </summary>
        public Task<FoodViewItem> GetCommonAsync(string name) => throw new NotSupportedException();
        public Task<FoodViewItem> GetBrandedAsync(string nixItemId) => throw new NotSupportedException();
        public Task<FoodViewItem> GetByUPCAsync(string upc) => throw new NotSupportedException();
    }

    [Fact]
    public async Task Sharing_the_log_with_a_friend_lists_them_until_the_share_is_removed()
    {
        var friend = await TestApi.CreateVerifiedUserAsync("friend");
        (await OpenLogTabAsync(friend)).Screen.Dispose();
        var user = await TestApi.CreateVerifiedUserAsync();
        var (screen, router) = await OpenLogTabAsync(user);
        using var _ = screen;

        await ShareLogWithAsync(router, friend.Username);
        // The minus icon's parent is the remove button. Afterwards the list is empty and the
        // server holds no granted permissions.
        await Visible(router, ".log-permission__user .fa-circle-minus").ParentElement!.ClickAsync(new());
        Wait(router, () => Assert.Contains("You aren't sharing your logs with anyone", Visible(router).TextContent));
        Assert.Empty((await screen.Get<IValtaVanService>().GetLogUserPermissionsAsync())!.GrantedPermissions);
    }

    [Fact]
    public async Task A_friend_s_shared_log_is_shown_read_only_with_their_name()
    {
        var user = await TestApi.CreateVerifiedUserAsync();
        (await OpenLogTabAsync(user)).Screen.Dispose();
        var friend = await TestApi.CreateVerifiedUserAsync("friend");
        var (screen, router) = await OpenLogTabAsync(friend);
        using (screen)
        {
            // The friend logs ground beef at Dinner and shares the log with the user.
            await AddFoodAsync(router, 2, "ground beef");
            await ShareLogWithAsync(router, user.Username);
        }

        (screen, router) = await OpenLogTabAsync(user);
        using (screen)
        {
            router.FindAll(".log-header__top-button").Last().Click();
            Wait(router, () => Assert.Contains(friend.Username, Visible(router).TextContent));
            // The last name in the list opens the friend's log read-only, without add, meal or
            // delete buttons.
            await Visible(router).QuerySelectorAll(".usernames__item").Last().ClickAsync(new());
            Wait(router, () => Assert.Contains("ground beef", LogBody(router)));
            Assert.Contains(friend.Username, router.Find(".readonly-user-message").TextContent);
            Assert.Empty(router.FindAll(".addfood-button"));
            Assert.Empty(router.FindAll(".addmeal-button"));
            Assert.Empty(router.FindAll(".delete-button__container"));

            router.FindAll(".nav-footer-item")[2].Click();
            // Going back to the log tab still shows the friend's log, named in the read-only
            // message by the friend's display name.
            Wait(router, () => Assert.Contains("friend tester", router.Find(".readonly-user-message").TextContent));

            router.FindAll(".log-header__top-button").Last().Click();
            Wait(router, () => Visible(router, ".log-permissions__share-button").Click());
            // The user removes the last share listed, leaving none shared with them.
            Wait(router, () => Visible(router).QuerySelectorAll(".log-permission__user .fa-circle-minus").Last().ParentElement!.Click());
            Wait(router, () => Assert.Contains("No one has shared their logs with you yet", Visible(router).TextContent));
        }
    }

    [Fact]
    public async Task A_recipe_is_logged_from_my_recipes_and_its_servings_changed_on_its_label()
    {
        var user = await TestApi.CreateVerifiedUserAsync();
        var (screen, router) = await OpenLogTabAsync(user);
        using var _ = screen;
        // The egg comes through the app's own food service. Four of them go into a recipe of two
        // servings.
        var egg = await screen.Get<INutritionixService>().GetCommonAsync("egg");
        egg.UnitAmount = 4;
        var omelette = new ValtaVan.UILibrary.Models.RecipeViewItem { Name = "Omelette", ServingsInRecipe = 2, Foods = [egg] };
        // Null means the recipe was created without error.
        Assert.Null(await screen.Get<IValtaVanService>().CreateRecipeAsync(omelette.ToHashModel(), [], []));

        router.FindAll(".addfood-button")[0].Click();
        Wait(router, () => Visible(router).QuerySelectorAll(".tabs > div").First(t => t.TextContent == "My Recipes").Click());
        Wait(router, () => Assert.Contains("Omelette", Visible(router, ".recent-row").TextContent));
        await Visible(router, ".recent-row .plus-button").ClickAsync(new());
        router.Find(".back-button").Click();
        Wait(router, () => Assert.Contains("Omelette", LogBody(router)));
        // Four eggs over two servings is two eggs per serving: the same 143 cal as the two-egg
        // item in the amount test.
        Assert.Contains("143 cal", LogBody(router));

        router.FindAll(".macro-row__info").First(r => r.TextContent.Contains("Omelette")).Click();
        await TypeAmountAsync(router, "2");
        await Visible(router, ".module-header__back-button").ClickAsync(new());
        // Setting servings to 2 doubles the item: 143 × 2 = 286 cal.
        Wait(router, () => Assert.Contains("286 cal", LogBody(router)));
    }

    // An old day lies before the synced window (the last 60 days): the app asks the server for it.
    [Fact]
    public async Task A_day_older_than_the_synced_window_is_read_from_the_server()
    {
        var user = await TestApi.CreateVerifiedUserAsync();
        // Three months back lies before the 60-day synced window.
        var old = DateTime.Now.AddMonths(-3);
        var (screen, router) = await OpenLogTabAsync(user);
        using (screen)
        {
            OpenCalendarMonthsBack(router, 3);
            // The calendar title names the month three back, so its day 1 is the old day.
            Wait(router, () => Assert.Equal(old.ToString("MMM yyyy"), Visible(router, ".log-header__date").TextContent));
            await router.InvokeAsync(() => router.FindAll(".calendar__item-container").First(d => d.TextContent.Trim() == "1").Click());
            // The old day shows the four default meals, and almonds go to Snack at index 3.
            Wait(router, () => Assert.Equal(4, router.FindAll(".meal-title__title").Count));
            await AddFoodAsync(router, 3, "almonds");
        }

        (screen, router) = await OpenLogTabAsync(user);
        // A new screen reads the old day again and finds the almonds, so the add was saved for
        // that day.
        using (screen)
        {
            OpenCalendarMonthsBack(router, 3);
            Wait(router, () => router.FindAll(".calendar__item-container").First(d => d.TextContent.Trim() == "1").Click());
            Wait(router, () => Assert.Contains("almonds", LogBody(router)));
        }
    }

    // Before the logs are first synced (a fresh install) no day is kept on the phone: each is read from the server.
    [Fact]
    public async Task Before_the_first_log_sync_every_day_is_read_from_the_server()
    {
        using var mauiApp = TestPhone.CreateMauiApp();
        // A fresh app's log date filter is DateTime.MaxValue, so every date falls before it.
        Assert.Equal(DateTime.MaxValue, await mauiApp.Services.GetRequiredService<ILocalTimestampService>().GetLogDateFilterAsync());
    }

    // What is copied or imported from yesterday becomes today's own: changing it today leaves yesterday as it was.
    [Theory]
    [InlineData("Copy From Yesterday")]
    [InlineData("Import Previous Day")]
    public async Task Copying_or_importing_yesterday_gives_today_its_own_items(string how)
    {
        var user = await TestApi.CreateVerifiedUserAsync();
        var (screen, router) = await OpenLogTabAsync(user);
        using var _ = screen;
        Day(router, -1);
        // Yesterday gets a Brunch meal, the fifth at index 4, holding one egg.
        await AddMealAsync(router, "Brunch");
        await AddFoodAsync(router, 4, "egg");
        Day(router, 1);
        if (how == "Import Previous Day")
        {
            Menu(router, how);
            Wait(router, () => router.Find(".import-button"));
            await router.Find(".import-button").ClickAsync(new());
        }
        else
        {
            // Before today has a Brunch meal there is no copy button. Adding one brings exactly
            // one, which is gone once used.
            Assert.Empty(router.FindAll(".body__meal-yesterday-button"));
            await AddMealAsync(router, "Brunch");
            Wait(router, () => Assert.Single(router.FindAll(".body__meal-yesterday-button")));
            await router.Find(".body__meal-yesterday-button").ClickAsync(new());
            Assert.Empty(router.FindAll(".body__meal-yesterday-button"));
        }

        Wait(router, () => Assert.Contains("egg", router.FindAll(".body__meal")[4].TextContent));
        // Today's egg is changed to 3 while yesterday must still read 1 large, so the two days do
        // not share the item.
        router.Find(".macro-row__info").Click();
        await TypeAmountAsync(router, "3");
        await router.Find(".module-header__back-button").ClickAsync(new());
        Wait(router, () => Assert.Contains("3 large", LogBody(router)));
        Day(router, -1);
        Assert.Contains("1 large", LogBody(router));
    }
}
