/*
 * Drives the mobile app's rendered Blazor router through bUnit, as a signed-in user would, across
 * profile, recipe, custom food, template, follow and saved-item flows, then checks the results
 * through the app's services and direct HTTP calls to the test API. Each test creates fresh
 * verified users on the test API and opens one or more AppScreen instances; a screen must be
 * disposed before another sign-in on the same phone data is started. The private helpers share one
 * pattern: every lookup is scoped to the `Shown` page and filtered by `Visible`, and each wait
 * retries for up to 30 seconds. That retry is also what lets a test act on an element that has not
 * rendered yet. JavaScript calls for images, follow state and the home feed are answered by
 * bUnit's JS interop mock, so picked photos and feed contents are fixed values.
 */
using IElement = AngleSharp.Dom.IElement;
using Bunit;
using System.Net.Http.Json;
using Newtonsoft.Json.Linq;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using IApplication = Microsoft.Maui.IApplication;
using ValtaVan.Mobile;
using ValtaVan.Models.FoodApi;
using ValtaVan.UILibrary.Components.Error;
using ValtaVan.UILibrary.Models;
using ValtaVan.UILibrary.Services.Interfaces;
using Xunit;
using User = (string Username, string Email, string Password);

namespace ValtaVan.Tests.Jobs;

public class ProfileRecipeJobTests
{
    // The page on top of the tab that is shown.
    private const string Shown = "article > div:not([hidden]) > .popup-wrapper:not([hidden])";

    [Fact]
    public async Task My_profile_shows_zero_counts_and_each_empty_tab_message()
    {
        var user = await TestApi.CreateVerifiedUserAsync();
        using var screen = new AppScreen();
        var app = await SignInAsync(screen, user);
        Tab(app, "Profile");
        Seen(app, "No recipes have been created");
        Assert.Equal(new[] { "0", "0" }, Counts(app));
        var messages = new[] { "No recipes have been created", "No recipes have been saved", "No plans have been created", "No plans have been saved" };
        for (var i = 0; i < 4; i++)
        {
            // Sticky buttons 0 to 3 open the four tabs in the order of `messages`, so each tab's
            // empty message is checked after its own button.
            Tap(app, ".sticky-button", index: i);
            Seen(app, messages[i]);
        }
    }

    [Fact]
    public async Task Create_a_recipe_checks_step_one_then_shows_on_my_profile_with_its_picture()
    {
        var user = await TestApi.CreateVerifiedUserAsync();
        using var screen = new AppScreen();
        PhotoPicker(screen);
        var app = await SignInAsync(screen, user);
        Tab(app, "Profile");
        Menu(app, "Add recipe");
        Tap(app, ".continue-publish");
        Seen(app, "A recipe name needs to be provided.");
        Type(app, ".text-input input", "Apple Pie");
        // A servings value of 0 makes step one fail with the servings message; 4 is typed after
        // the check.
        Type(app, ".int-input input", "0");
        Tap(app, ".continue-publish");
        Seen(app, "Servings have to be greater than 0.");
        Type(app, ".int-input input", "4");
        // Ticking four diet boxes goes one past the limit of three, so step one is refused;
        // unticking index 3 leaves exactly three.
        for (var i = 0; i < 4; i++) Do(app, e => e.Change(true), "input[id^=diet_]", index: i);
        Tap(app, ".continue-publish");
        Seen(app, "Only 3 diet types can be selected.");
        Do(app, e => e.Change(false), "input[id^=diet_]", index: 3);
        for (var i = 0; i < 4; i++) Do(app, e => e.Change(true), "input[id^=category_]", index: i);
        Tap(app, ".continue-publish");
        Seen(app, "Only 3 food categorys can be selected.");
        Do(app, e => e.Change(false), "input[id^=category_]", index: 3);
        Tap(app, ".continue-publish");
        AddFoodFromLookup(app, "apple");
        Tap(app, ".recipe-instructions", "Add Instructions");
        Do(app, e => e.Change("Bake it."), "textarea");
        Tap(app, ".instructions-edit__buttons .header__save");
        Tap(app, ".recipe-instructions", "Add Image");
        PickPhoto(app, "#fileInput2");
        El(app, ".recipe-image__pic");
        Tap(app, ".header__publish");
        El(app, ".recipe-photo__name", "Apple Pie");
        var recipe = Assert.Single(await screen.Get<IValtaVanService>().GetDetailedRecipes());
        // The recipe keeps one food, the apple added from the lookup, with the typed name,
        // servings and instructions.
        Assert.Equal(("Apple Pie", 4, "Bake it.", 1), (recipe.Name, recipe.ServingsInRecipe, recipe.Instructions, recipe.Foods.Count));
        // The server tags it with the three diets and categories: these name its tag feeds.
        var published = await screen.Get<IValtaVanService>().GetProfileRecipeAsync(user.Username, recipe.Id);
        Assert.Equal((3, 3), (published.DietTypes.Count, published.FoodTypes.Count));
        Assert.True(await ImageExistsAsync(recipe.Id));
    }

    [Fact]
    public async Task Custom_foods_are_checked_created_edited_and_deleted()
    {
        var user = await TestApi.CreateVerifiedUserAsync();
        using var screen = new AppScreen();
        var app = await SignInAsync(screen, user);
        Tab(app, "Log");
        Tap(app, ".addfood-button");
        Tap(app, ".tabs div", "My Foods");
        Tap(app, "button", "Manage");
        Seen(app, "No foods have been created...");
        Tap(app, ".header-button", "Create Food");
        // Each row fills the name, unit name and unit amount, saves, and expects one validation
        // message. The fields keep their values into the next row, so only one problem is new each
        // time.
        foreach (var (name, unit, amount, message) in new[]
        {
            (" ", "", "1", "Name cannot be white space."),
            ("Toast", "slice2", "1", "Unit name must only contain letters"),
            ("Toast", "slice", "0", "Unit amount cannot be 0.")
        })
        {
            Type(app, ".text-input input", name, 0);
            Type(app, ".text-input input", unit, 1);
            Type(app, ".decimal-input input", amount, 0);
            Tap(app, ".header__save");
            Seen(app, message);
        }

        // Decimal input 0 is the unit amount and input 1 is the calories typed for that amount.
        // With 2 units and 160 calories, the saved food stores 160 / 2 = 80 calories per unit.
        Type(app, ".decimal-input input", "2", 0);
        Type(app, ".decimal-input input", "160", 1);
        Tap(app, ".header__save");
        El(app, ".macro-row__title", "Toast");
        var food = Assert.Single(await screen.Get<IValtaVanService>().GetAllFoods());
        Assert.Equal(80, food.NutrientLookUpPerUnit[NutrientType.Calories]);
        Tap(app, ".macro-row__column");
        Type(app, ".text-input input", "Rye Toast", 0);
        Tap(app, ".header__save");
        El(app, ".macro-row__title", "Rye Toast");
        // A food created after the edit leaves the edited one as it was saved on the phone.
        Tap(app, ".header-button", "Create Food");
        Type(app, ".text-input input", "Honey", 0);
        Type(app, ".text-input input", "tbsp", 1);
        Type(app, ".decimal-input input", "1", 0);
        Tap(app, ".header__save");
        El(app, ".macro-row__title", "Honey");
        Tap(app, ".module-header__back-button");
        El(app, ".my-row", "Honey");
        // Both names must show under My Foods, so creating the second food did not overwrite the
        // renamed first one.
        Assert.Equal(new[] { "Honey", "Rye Toast" }, app.FindAll($"{Shown} .my-row .recent-row__name").Select(e => e.TextContent).Order());
        food = Assert.Single(await screen.Get<IValtaVanService>().GetAllFoods(), f => f.Name != "Honey");
        Assert.Equal(("Rye Toast", 2.0, 80.0), (food.Name, food.UnitAmount, food.NutrientLookUpPerUnit[NutrientType.Calories]));
        Tap(app, "button", "Manage");
        // Each pass deletes the first remaining row and waits until the list shrinks to `left`:
        // one row after the first pass, none after the second.
        for (var left = 1; left >= 0; left--)
        {
            Tap(app, ".macro-row__buttons button");
            Tap(app, "button", "Delete");
            app.WaitForAssertion(() => Assert.Equal(left, app.FindAll($"{Shown} .macro-row__title").Count), TimeSpan.FromSeconds(30));
        }

        Seen(app, "No foods have been created...");
        Assert.Empty(await screen.Get<IValtaVanService>().GetAllFoods());
    }

    [Fact]
    public async Task Change_my_profile_picture_and_it_shows_again_after_a_restart()
    {
        var user = await TestApi.CreateVerifiedUserAsync();
        var phone = TestPhone.NewAppDataDirectory();
        using (var screen = new AppScreen(phone))
        {
            PhotoPicker(screen);
            var app = await SignInAsync(screen, user);
            Tab(app, "Profile");
            Tap(app, ".info__add-portrait-button");
            El(app, ".change-image", "Add Image");
            PickPhoto(app, "#fileInput");
            // The portrait source becomes the mocked blob URL once the upload is accepted.
            app.WaitForAssertion(() => Assert.Equal("blob:picked", app.Find($"{Shown} .info__portrait-selected").GetAttribute("src")), TimeSpan.FromSeconds(30));
        }

        // A second screen over the same app-data directory stands in for restarting the phone, so
        // the sign-in must come from stored data. The first screen was disposed at the end of the
        // using block above.
        using var restarted = new AppScreen(phone);
        restarted.MauiApp.Services.GetRequiredService<IApplication>();
        var again = restarted.Start();
        again.WaitForAssertion(() => Assert.NotEmpty(again.FindAll(".nav-footer")), TimeSpan.FromSeconds(30));
        Tab(again, "Profile");
        // After the restart the portrait is loaded from the server's upload path for this user,
        // not from the blob.
        Assert.StartsWith($"{TestApi.Url}imageuploads/{user.Username}.jpg", El(again, ".info__portrait-selected").GetAttribute("src"));
        Tap(again, ".info__add-portrait-button");
        El(again, ".change-image", "Change Image");
        Assert.True(await ImageExistsAsync(user.Username));
    }

    [Fact]
    public async Task A_profile_picture_the_server_refuses_is_not_shown_as_saved()
    {
        var user = await TestApi.CreateVerifiedUserAsync();
        using var screen = new AppScreen();
        PhotoPicker(screen);
        // The selector's upload goes out without the sign-in, so the server refuses it.
        screen.Context.Services.AddTransient(_ => new HttpClient { BaseAddress = new Uri(TestApi.Url) });
        var app = await SignInAsync(screen, user);
        Tab(app, "Profile");
        Tap(app, ".info__add-portrait-button");
        El(app, ".change-image", "Add Image");
        PickPhoto(app, "#fileInput");

        // The profile shows its tab bar again once the selector has closed.
        app.WaitForElement(".footer", TimeSpan.FromSeconds(30));
        // The portrait must not keep the picked blob as its source, and no image may exist on the
        // server for this user.
        Assert.NotEqual("blob:picked", El(app, ".info__portrait-selected").GetAttribute("src"));
        Assert.False(await ImageExistsAsync(user.Username));
    }

    [Fact]
    public async Task Edit_my_recipe_then_delete_it_from_the_template_that_uses_it()
    {
        var user = await TestApi.CreateVerifiedUserAsync();
        using var screen = new AppScreen();
        PhotoPicker(screen);
        var app = await SignInAsync(screen, user);
        var service = screen.Get<IValtaVanService>();
        // Soup has 2 servings of one food, Broth, and the Week template uses it, so deleting the
        // recipe later has to deal with the template.
        var soup = await RecipeAsync(screen, "Soup", 2, Food("Broth", 100, 2));
        await PlanAsync(screen, "Week", soup);
        Tab(app, "Profile");
        Tap(app, ".recipe-photo", "Soup");
        Tap(app, ".recipe-title__icon");
        Type(app, ".text-input input", "Stew");
        Tap(app, ".module-header__back-button");
        // Servings are set to 4, apple is added with an amount of 2, and Broth's row is removed,
        // so apple is the only food left.
        Type(app, "#recipeServingsEditAmount", "4");
        AddFoodFromLookup(app, "apple");
        Tap(app, ".macro-row__info", "apple");
        Type(app, ".serving-container__amount input", "2");
        Tap(app, ".module-header__back-button");
        Tap(app, ".delete-button__container", index: 0); // Broth's row is first
        Tap(app, ".recipe-instructions", "Add Instructions");
        Do(app, e => e.Change("Simmer."), "textarea");
        Tap(app, ".instructions-edit__buttons .header__save");
        Tap(app, ".recipe-instructions", "Add Image");
        PickPhoto(app, "#fileInput2");
        Tap(app, ".header__changes .header__save");
        El(app, ".recipe-photo__name", "Stew");
        var stew = await service.GetRecipeAsync(soup.Id);
        Assert.Equal(("Stew", 4, "Simmer.", "apple", 2.0), (stew.Name, stew.ServingsInRecipe, stew.Instructions, stew.Foods.Single().Name, stew.Foods.Single().UnitAmount));
        Assert.True(await ImageExistsAsync(soup.Id), soup.Id);
        Tap(app, ".recipe-photo", "Stew");
        El(app, ".author-row");
        Menu(app, "Delete");
        Tap(app, ".buttons-container__button", "Delete");
        // Deleting a recipe used by a template first names that template and asks to continue.
        Seen(app, "Week");
        Seen(app, "Would you like to continue?");
        Tap(app, "button", "Yes");
        Seen(app, "No recipes have been created");
        var week = Assert.Single(await service.GetDetailedPlans());
        // The template survives the delete, but none of its meals keep any recipe.
        Assert.Empty(week.Meals.SelectMany(m => m.Recipes));
        Assert.Null(await service.GetRecipeAsync(soup.Id));
    }

    [Fact]
    public async Task Create_a_day_template_then_edit_and_delete_it()
    {
        var user = await TestApi.CreateVerifiedUserAsync();
        using var screen = new AppScreen();
        var app = await SignInAsync(screen, user);
        var soup = await RecipeAsync(screen, "Soup", 2, Food("Broth", 100, 2));
        await PlanAsync(screen, "Old", soup);
        Tab(app, "Profile");
        Menu(app, "Add template");
        Tap(app, ".continue-publish");
        Seen(app, "A meal plan name needs to be provided.");
        Type(app, ".text-input input", "Monday");
        Tap(app, ".continue-publish");
        // Copy Existing Template is only checked to list Old; going back leads to Create New
        // Template.
        Tap(app, ".copy-button", "Copy Existing Template");
        El(app, ".select-plan__container .macro-row__title", "Old");
        Tap(app, ".module-header__back-button");
        Tap(app, ".copy-button", "Create New Template");
        // The first add-food button belongs to the first meal, so apple and Soup both land in
        // Breakfast.
        Tap(app, ".meal-title .addfood-button");
        Type(app, "input[type=search]", "apple");
        Tap(app, ".add-button", "Add Food");
        Seen(app, "Item Added");
        Tap(app, ".search button", "X");
        Tap(app, ".tabs div", "My Recipes");
        Tap(app, ".recent-row .plus-button");
        Tap(app, ".back-button");
        El(app, ".macro-row__name", "apple");
        El(app, ".macro-row__name", "Soup");
        Tap(app, ".addmeal-button");
        Type(app, ".modal-content .text-input input", "Brunch");
        Tap(app, ".modal-content button");
        El(app, ".meal-title__title", "Brunch");
        Tap(app, ".header__publish");
        El(app, ".macro-row__title", "Monday");
        var monday = (await screen.Get<IValtaVanService>().GetDetailedPlans()).Single(p => p.Name == "Monday");
        // A new template starts with Breakfast, Lunch and Dinner; the added Brunch comes last.
        Assert.Equal(new[] { "Breakfast", "Lunch", "Dinner", "Brunch" }, monday.Meals.Select(m => m.Name));
        Assert.Equal(("apple", "Soup"), (monday.Meals[0].Ingredients.Single().Name, monday.Meals[0].Recipes.Single().Name));
        Tap(app, ".macro-row__column", "Monday");
        Tap(app, ".plan-title__icon");
        Type(app, ".text-input input", "Tuesday");
        Tap(app, ".module-header__back-button");
        Tap(app, ".header__save");
        El(app, ".macro-row__title", "Tuesday");
        Tap(app, ".macro-row__column", "Tuesday");
        Menu(app, "Delete");
        Tap(app, ".buttons-container__button", "Delete");
        // Waits until the rename to Tuesday and its delete leave only Old on the server.
        app.WaitForAssertion(() => Assert.DoesNotContain("Tuesday", app.Find(Shown).TextContent));
        Assert.Equal("Old", Assert.Single(await screen.Get<IValtaVanService>().GetDetailedPlans()).Name);
    }

    [Fact]
    public async Task Follow_and_unfollow_another_user_found_by_search_and_open_profiles_from_the_lists()
    {
        var (amy, bob, _, _) = await AmyAndBobAsync();
        using (var screen = new AppScreen())
        {
            // The feed client answers whether amy follows bob.
            var isFollowing = screen.Context.JSInterop.Setup<bool>("isFollowing", _ => true);
            isFollowing.SetResult(false);
            var app = await SignInAsync(screen, amy);
            FindUser(app, bob.Username);
            Tap(app, ".follow-button", "Follow");
            isFollowing.SetResult(true);
            El(app, ".follow-button", "Following");
            // On the second user's profile the first count is followers, so one follow gives 1 and
            // 0. The first user's own profile then shows 0 and 1.
            Assert.Equal(new[] { "1", "0" }, Counts(app));
            Tap(app, ".info__stats-item", "Followers");
            Tap(app, ".usernames__item", amy.Username);
            Assert.Equal(new[] { "0", "1" }, Counts(app));
            Tap(app, ".info__stats-item", "Following");
            Tap(app, ".usernames__item", bob.Username);
            Tap(app, ".follow-button", "Following");
            El(app, ".follow-button", "Follow");
            Assert.Equal(new[] { "0", "0" }, Counts(app));
        }

        using (var bobs = new AppScreen())
        {
            await SignInAsync(bobs, bob);
            // The second user's account is deleted from that user's own signed-in screen before
            // the first user looks again.
            await bobs.Get<IUserManagementService>().DeleteUserAsync();
        }

        using var later = new AppScreen();
        // The home feed mock returns one activity authored by the deleted user, so tapping that
        // author opens a removed profile.
        later.Context.JSInterop.Setup<string>("getActivitiesFromHomeFeed", _ => true)
            .SetResult($"[{{\"id\":\"1\",\"author\":\"{bob.Username}\",\"object\":\"Pie\",\"foreign_id\":\"pie\"}}]");
        var home = await SignInAsync(later, amy);
        Tap(home, ".author", bob.Username);
        Seen(home, "This profile has been removed.");
    }

    [Fact]
    public async Task Save_another_users_recipe_and_find_a_deleted_one_gone()
    {
        var (amy, bob, recipes, _) = await AmyAndBobAsync();
        using var screen = new AppScreen();
        var app = await SignInAsync(screen, amy);
        FindUser(app, bob.Username);
        Tap(app, ".recipe-photo", "Pie");
        El(app, ".author-row");
        Tap(app, ".header__download");
        El(app, ".recipe-photo__name", "Pie");
        var saved = Assert.Single(await screen.Get<IValtaVanService>().GetOverviewRecipes());
        // Pie is 2 cups of Flour at 100 calories per cup over 2 servings, so 100 × 2 / 2 = 100
        // calories a serving. The saved copy is favorited and keeps its author.
        Assert.Equal(("Pie", true, bob.Username, 100.0), (saved.Name, saved.IsFavorited, saved.Author, saved.NutrientLookUp[NutrientType.Calories]));
        // `recipes[1]` is Tart. It is deleted on the server by its author while the first user's
        // screen still lists it.
        await DeleteAsOtherAsync(bob, $"api/syncrecipes/{recipes[1].Id}");
        Tab(app, "Search");
        Tap(app, ".header__back-button");
        Tap(app, ".recipe-photo", "Tart");
        Seen(app, $"Oops! Looks like {bob.Username} has deleted this recipe.");
        // Trying to save the deleted Tart adds nothing, so Pie stays the only saved recipe.
        await screen.Get<IValtaVanService>().SaveNewRecipeAsync(recipes[1].Id, bob.Username);
        Assert.Equal("Pie", Assert.Single(await screen.Get<IValtaVanService>().GetOverviewRecipes()).Name);
    }

    [Fact]
    public async Task Save_another_users_template_and_find_a_deleted_one_gone()
    {
        var (amy, bob, _, plans) = await AmyAndBobAsync();
        using var screen = new AppScreen();
        var app = await SignInAsync(screen, amy);
        FindUser(app, bob.Username);
        // Sticky button index 2 opens the author's created templates.
        Tap(app, ".sticky-button", index: 2);
        Tap(app, ".macro-row__column", "Week");
        El(app, ".author-row");
        Tap(app, ".header__download");
        El(app, ".macro-row__title", "Week");
        var saved = Assert.Single(await screen.Get<IValtaVanService>().GetOverviewPlans());
        // Week holds one serving of Pie, and the test expects 100 calories, the same as one Pie
        // serving.
        Assert.Equal(("Week", true, 100.0), (saved.Name, saved.IsFavorited, saved.NutrientLookUp[NutrientType.Calories]));
        await DeleteAsOtherAsync(bob, $"api/syncplans/{plans[1].Id}");
        Tab(app, "Search");
        Tap(app, ".header__back-button");
        Tap(app, ".macro-row__column", "Menu");
        Seen(app, $"Oops! Looks like {bob.Username} has deleted this plan.");
    }

    // The create-or-edit choice: a saved recipe or template is edited in place as my saved copy.
    [Fact]
    public async Task Editing_a_saved_recipe_or_template_updates_my_saved_copy()
    {
        var (amy, bob, recipes, plans) = await AmyAndBobAsync();
        using var screen = new AppScreen();
        var app = await SignInAsync(screen, amy);
        var service = screen.Get<IValtaVanService>();
        await service.SaveNewRecipeAsync(recipes[0].Id, bob.Username);
        await service.FavoriteDayMealPlanAsync(plans[0].Id, bob.Username);
        Tab(app, "Profile");
        Tap(app, ".sticky-button", index: 1);
        Tap(app, ".recipe-photo", "Pie");
        Type(app, "#recipeServingsEditAmount", "4");
        Tap(app, ".header__changes .header__save");
        El(app, ".recipe-photo__name", "Pie");
        var recipe = Assert.Single(await service.GetDetailedRecipes());
        // The edited copy keeps the source recipe's Id and favorite flag, takes the new servings,
        // and records the editor.
        Assert.Equal((recipes[0].Id, true, 4, amy.Username), (recipe.Id, recipe.IsFavorited, recipe.ServingsInRecipe, recipe.EditedBy));
        Tap(app, ".sticky-button", index: 3);
        Tap(app, ".macro-row__column", "Week");
        Tap(app, ".delete-button__container");
        Tap(app, ".header__save");
        El(app, ".macro-row__title", "Week");
        var plan = Assert.Single(await service.GetDetailedPlans());
        // Removing the only recipe row from the saved Week leaves no recipes in any meal, while
        // the Id and favorite flag stay.
        Assert.Equal((plans[0].Id, true, 0), (plan.Id, plan.IsFavorited, plan.Meals.Sum(m => m.Recipes.Count)));
    }

    // A recipe serving is its foods (per unit x amount x multiplier) over its servings; a template adds
    // its foods and its recipes' servings, and so do the tiles that show them.
    [Theory]
    [InlineData(4, 1.0, null, 23.66)]
    [InlineData(2, 2.0, 0.5, 47.32)]
    [InlineData(1, 3.0, 2.0, 567.84)]
    public void Nutrients_per_serving_and_template_totals(int servings, double amount, double? multiplier, double perServing)
    {
        // Worked rows, with calories per cup of 94.64: 94.64 × 1 × 1 / 4 = 23.66; 94.64 × 2 × 0.5
        // / 2 = 47.32; 94.64 × 3 × 2 / 1 = 567.84. A null multiplier counts as 1.
        var apple = Food("apple", 94.64, amount);
        apple.Multiplier = multiplier;
        var recipe = new RecipeViewItem { ServingsInRecipe = servings, Foods = new[] { apple } };
        Assert.Equal(perServing, recipe.NutrientLookUp[NutrientType.Calories]!.Value, 2);
        Assert.Equal(perServing, recipe.ToHashModel().NutrientLookUp[NutrientType.Calories]!.Value, 2);
        Assert.Equal(perServing, recipe.ToOverviewItem().NutrientLookUp[NutrientType.Calories]!.Value, 2);
        var serving = new RecipeServingsAmountViewItem(recipe) { Servings = 1.5 };
        var plan = new DayMealPlanViewItem { Meals = new[] { new MealViewItem { Ingredients = new[] { apple }, Recipes = new[] { serving } }, new MealViewItem() } };
        // For the first row this is 94.64 + 1.5 × 23.66 = 130.13. The second, empty meal adds
        // nothing.
        var total = apple.NutrientLookUp[NutrientType.Calories]!.Value + 1.5 * perServing;
        Assert.Equal(total, plan.ToOverviewItem().NutrientLookUp[NutrientType.Calories]!.Value, 2);
        Assert.Equal(total, plan.ToHashModel().NutrientLookUp[NutrientType.Calories]!.Value, 2);
        // Protein is fixed at 5 per cup. The first row expects 5 + 1.5 × 5 / 4 = 6.875.
        var protein = 5 * amount * (multiplier ?? 1);
        Assert.Equal(protein + 1.5 * protein / servings, plan.NutrientLookUp[NutrientType.Protein]!.Value, 2);
    }

    // Signs in as the phone does it: the phone creates the App first, which wires the messenger.
    private static async Task<IRenderedComponent<RouterMobile>> SignInAsync(AppScreen screen, User user)
    {
        // Resolving `IApplication` builds the app object before the router starts. The restart
        // test does the same before `Start`.
        screen.MauiApp.Services.GetRequiredService<IApplication>();
        return await screen.StartSignedInAsync(user);
    }

    /// <summary>
    /// Not waited for: `First` throws at once if no footer item with that text has rendered.
    /// </summary>
    private static void Tab(IRenderedComponent<RouterMobile> app, string name)
        => app.FindAll(".nav-footer-item").First(e => e.TextContent.Contains(name)).Click();

    // A shown element, waited for.
    private static IElement El(IRenderedComponent<RouterMobile> app, string css, string text = null, int index = 0)
    {
        IElement found = null;
        // `WaitForAssertion` retries after each render until both checks pass or 30 seconds run
        // out. An exception held by an error popup therefore fails the wait with that exception's
        // text.
        app.WaitForAssertion(() => { NoError(app); found = Pick(app, css, text, index); }, TimeSpan.FromSeconds(30));
        return found;
    }

    private static IElement Pick(IRenderedComponent<RouterMobile> app, string css, string text, int index)
        => app.FindAll($"{Shown} {css}").Where(e => Visible(e) && (text == null || e.TextContent.Contains(text))).ElementAt(index);

    // Acts on a shown element between two renders, so that its handlers are the current ones.
    private static void Do(IRenderedComponent<RouterMobile> app, Action<IElement> action, string css, string text = null, int index = 0)
    {
        El(app, css, text, index);
        // The element is found again inside the renderer's dispatcher, because a render after the
        // wait may have replaced it. The call blocks until the action and its handlers finish.
        app.InvokeAsync(() => action(Pick(app, css, text, index))).GetAwaiter().GetResult();
    }

    private static void Tap(IRenderedComponent<RouterMobile> app, string css, string text = null, int index = 0) => Do(app, e => e.Click(), css, text, index);

    private static void Type(IRenderedComponent<RouterMobile> app, string css, string value, int index = 0)
    {
        // The input is dispatched first, then a key-up, but only where the element has a key-up
        // handler; each step finds the element again.
        Do(app, e => e.Input(value), css, index: index);
        Do(app, e => { if (e.HasAttribute("blazor:onkeyup")) e.KeyUp(); }, css, index: index);
    }

    // A header menu: its button opens it, then an item is pressed.
    private static void Menu(IRenderedComponent<RouterMobile> app, string item)
    {
        Tap(app, ".button-style button");
        // Menu items are triggered by a mouse-down event, picked by their text.
        Do(app, e => e.MouseDown(), ".dropdown-button", item);
    }

    // Text a person can see: in an element that neither hides nor sits in a hidden parent.
    private static void Seen(IRenderedComponent<RouterMobile> app, string text) => app.WaitForAssertion(() =>
    {
        NoError(app);
        // Requiring that no child holds the text matches the innermost element with it, whose own
        // hidden or style attributes then decide visibility.
        Assert.Contains(app.FindAll($"{Shown} *"), e => e.TextContent.Contains(text) && !e.Children.Any(c => c.TextContent.Contains(text)) && Visible(e));
    }, TimeSpan.FromSeconds(30));

    // A file input is hidden: the page's own button clicks it.
    private static bool Visible(IElement element)
    {
        // The walk checks the element and each ancestor, stopping at a file input. A file input
        // itself always counts as visible, even though it is hidden.
        for (var e = element; e != null && e.GetAttribute("type") != "file"; e = e.ParentElement)
        {
            // Only the `hidden` attribute and inline `display:none` count; spaces are removed so
            // `display: none` also matches. Styles from classes are not checked.
            if (e.HasAttribute("hidden") || (e.GetAttribute("style") ?? "").Replace(" ", "").Contains("display:none")) return false;
        }

        return true;
    }

    private static void NoError(IRenderedComponent<RouterMobile> app)
    {
        // Only the first exception from the first popup that has any is reported.
        var error = app.FindComponents<ErrorPopup>().SelectMany(p => p.Instance.ReceivedExceptions).FirstOrDefault();
        Assert.True(error == null, error?.ToString());
    }

    private static string[] Counts(IRenderedComponent<RouterMobile> app)
    {
        string[] counts = null;
        // Waits until no stat still shows the `--` placeholder, then returns the numbers in page
        // order.
        app.WaitForAssertion(() => Assert.DoesNotContain("--", counts = app.FindAll($"{Shown} .info__stats-item-number").Select(e => e.TextContent).ToArray()), TimeSpan.FromSeconds(30));
        return counts;
    }

    private static void FindUser(IRenderedComponent<RouterMobile> app, string username)
    {
        Tab(app, "Search");
        // Typing the username into search lists matching users; the matching row opens that
        // profile.
        Type(app, "input[type=search]", username);
        Tap(app, ".usernames__item", username);
    }

    private static void AddFoodFromLookup(IRenderedComponent<RouterMobile> app, string food)
    {
        Tap(app, ".addfood-button");
        Type(app, "input[type=search]", food);
        // After the confirmation shows, the back button returns to the page being built, where the
        // food's row must appear.
        Tap(app, ".add-button", "Add Food");
        Seen(app, "Item Added");
        Tap(app, ".back-button");
        El(app, ".macro-row__name", food);
    }

    /// <summary>
    /// Every test food is measured in cups with 5 protein per unit; only calories and amount vary.
    /// </summary>
    private static FoodViewItem Food(string name, double calories, double amount) => new()
    {
        Name = name, UnitName = "cup", UnitAmount = amount,
        NutrientLookUpPerUnit = new Dictionary<NutrientType, double?> { [NutrientType.Calories] = calories, [NutrientType.Protein] = 5 }
    };

    private static async Task<RecipeViewItem> RecipeAsync(AppScreen screen, string name, int servings, FoodViewItem food)
    {
        var recipe = new RecipeViewItem { Name = name, ServingsInRecipe = servings, Foods = new[] { food }, PublishDate = DateTime.UtcNow };
        // The test expects a null result from creation and fails on anything else. Both trailing
        // arguments are empty collections.
        Assert.Null(await screen.Get<IValtaVanService>().CreateRecipeAsync(recipe.ToHashModel(), [], []));
        return recipe;
    }

    private static async Task<DayMealPlanViewItem> PlanAsync(AppScreen screen, string name, RecipeViewItem recipe)
    {
        // The plan has one Lunch meal holding the recipe, wrapped with no servings set.
        var lunch = new MealViewItem { Name = "Lunch", Recipes = new[] { new RecipeServingsAmountViewItem(recipe) } };
        var plan = new DayMealPlanViewItem { Name = name, PublishDate = DateTime.UtcNow, Meals = new[] { lunch } };
        Assert.Null(await screen.Get<IValtaVanService>().CreateDayMealPlan(plan));
        return plan;
    }

    // Bob signs in (so search lists him) with recipes Pie and Tart and templates Week and Menu of Pie.
    private static async Task<(User Amy, User Bob, RecipeViewItem[] Recipes, DayMealPlanViewItem[] Plans)> AmyAndBobAsync()
    {
        // Both users are new on each call, so tests do not share accounts. The second user's
        // screen is disposed once the items exist.
        var amy = await TestApi.CreateVerifiedUserAsync("amy");
        var bob = await TestApi.CreateVerifiedUserAsync("bob");
        using var bobs = new AppScreen();
        await SignInAsync(bobs, bob);
        var pie = await RecipeAsync(bobs, "Pie", 2, Food("Flour", 100, 2));
        var tart = await RecipeAsync(bobs, "Tart", 1, Food("Butter", 50, 1));
        return (amy, bob, new[] { pie, tart }, new[] { await PlanAsync(bobs, "Week", pie), await PlanAsync(bobs, "Menu", pie) });
    }

    // What the other user's phone sends meanwhile.
    private static async Task DeleteAsOtherAsync(User user, string path)
    {
        using var client = new HttpClient { BaseAddress = new Uri(TestApi.Url) };
        var signIn = await client.PostAsJsonAsync("identity/signin", new { email = user.Email, password = user.Password });
        // The bearer token is the `idToken` field of the sign-in response.
        client.DefaultRequestHeaders.Authorization = new("Bearer", JObject.Parse(await signIn.Content.ReadAsStringAsync())["idToken"]!.ToString());
        (await client.DeleteAsync($"{path}/{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}")).EnsureSuccessStatusCode();
    }

    private static async Task<bool> ImageExistsAsync(string id)
    {
        using var client = new HttpClient();
        // The request carries no credentials; any success status counts as the image existing.
        return (await client.GetAsync($"{TestApi.Url}imageuploads/{id}.jpg")).IsSuccessStatusCode;
    }

    // Taps the selector's own button, which shows once the page has looked for the current picture (a file
    // picked before then is dropped when that look ends), picks a file, waits for its preview and goes back.
    private static void PickPhoto(IRenderedComponent<RouterMobile> app, string input)
    {
        Tap(app, ".change-image");
        // The change event carries an empty value, because the mocked module supplies the blob URL
        // and file stream whatever is picked.
        Do(app, e => e.Change(""), input);
        // The preview's source must become the mocked `blob:picked` before the selector is closed.
        El(app, ".info__portrait-selected[src='blob:picked']");
        Tap(app, ".module-header__back-button");
    }

    // The browser's image module: the picked file comes back as a JPEG blob.
    private static void PhotoPicker(AppScreen screen)
    {
        var images = screen.Context.JSInterop.SetupModule("./_content/ValtaVan.UILibrary/js/images.js");
        // `resizeImage` is answered with a further mocked module object.
        images.SetupModule(i => i.Identifier == "resizeImage");
        // `getBlobUrl` returns the value the preview checks in `PickPhoto` and the profile tests
        // wait for.
        images.Setup<string>("getBlobUrl", _ => true).SetResult("blob:picked");
        images.Setup<IJSStreamReference>("getFileStream", _ => true).SetResult(new Jpeg());
    }

    private sealed class Jpeg : IJSStreamReference
    {
        /// <summary>
        /// Shared by every stream this class opens.
        /// </summary>
        private static readonly byte[] Bytes = { 0xFF, 0xD8, 0xFF, 0xE0, 0, 0x10, 0x4A, 0x46, 0x49, 0x46, 0, 0xFF, 0xD9 };
        public long Length => Bytes.Length;
        /// <summary>
        /// Each call returns a new MemoryStream over the same array and ignores the size limit.
        /// </summary>
        public ValueTask<Stream> OpenReadStreamAsync(long maxAllowedSize = 512000, CancellationToken cancellationToken = default) => new(new MemoryStream(Bytes));
        public ValueTask DisposeAsync() => default;
    }
}
