/*
 * Tests UI library services and extensions in isolation: the tab page stacks, the sign-in page
 * stack, the event aggregator, grocery list generation, nutrient lookups, plan copying and
 * fraction formatting. Grocery generation needs an IValtaVanService. FakeValtaVanService builds
 * one with DispatchProxy, and it answers only GetDetailedRecipes, with the recipes it was given.
 */
using System.Globalization;
using System.Reflection;
using ValtaVan.Models.FoodApi;
using ValtaVan.Models.GroceryList;
using ValtaVan.UILibrary.Components.Groceries;
using ValtaVan.UILibrary.Components.HomeFeed;
using ValtaVan.UILibrary.Components.Landing;
using ValtaVan.UILibrary.Components.LogFood;
using ValtaVan.UILibrary.Extensions;
using ValtaVan.UILibrary.Models;
using ValtaVan.UILibrary.Services;
using ValtaVan.UILibrary.Services.Interfaces;
using Xunit;

namespace ValtaVan.Tests.UILibrary;

public class ServiceRuleTests
{
    [Fact]
    public void PageStack_pops_to_the_tabs_root_and_keeps_each_tab_apart()
    {
        var stacks = new PageStackService();
        var changed = new List<TabType>();
        // Records the tab passed with each change event.
        stacks.OnChange += changed.Add;

        stacks.CurrentTab = TabType.Log;
        stacks.SetDefaults(TabType.Log);
        // SetDefaults gives the Log tab its root page and the push adds a second. The top page's
        // Item3 is asserted true, and the other tabs stay untouched.
        stacks.PushPage<LogDateSelector>();
        Assert.Equal(2, stacks.GetPages(TabType.Log).Length);
        Assert.True(stacks.GetPages(TabType.Log)[1].Item3);
        Assert.Empty(stacks.GetPages(TabType.Home));

        stacks.PopPage();
        stacks.PopPage();
        // Popping the last page puts the tab's root page back.
        Assert.Single(stacks.GetPages(TabType.Log));

        // Navigating to a page on another tab switches CurrentTab, and that tab then holds just
        // the one page.
        stacks.NavigateToPageOnSpecifiedTab<HomeNotificationsPage>(TabType.Home);
        Assert.Equal(TabType.Home, stacks.CurrentTab);
        Assert.Single(stacks.GetPages(TabType.Home));

        // Empties the tab without navigating, yet still raises OnChange with that tab.
        stacks.ResetTabDontNavigate(TabType.Log);
        Assert.Empty(stacks.GetPages(TabType.Log));
        Assert.Equal(TabType.Log, changed.Last());

        // Resets every tab to empty and makes Home current again.
        stacks.ResetStacks();
        Assert.Equal(TabType.Home, stacks.CurrentTab);
        Assert.Empty(stacks.GetPages(TabType.Home));

        // The default page goes onto the tab asked for, not the current one.
        stacks.SetDefaults(TabType.Search);
        Assert.Single(stacks.GetPages(TabType.Search));
        Assert.Empty(stacks.GetPages(TabType.Home));
    }

    [Fact]
    public void SignInStack_resets_to_one_page_and_clears_without_telling()
    {
        var stack = new SignInStackService();
        var changes = 0;
        stack.OnChange += () => changes++;

        // Reset, push and three pops are five calls but give only 4 change events, so not each
        // call raises one. Popping past empty leaves the stack empty.
        stack.ResetStack();
        stack.PushPage<SignInResetPassword1>();
        var pages = stack.GetPages();
        Assert.Equal(2, pages.Length);
        Assert.False(pages[0].isLast);
        Assert.True(pages[1].isLast);

        stack.PopPage();
        stack.PopPage();
        stack.PopPage();
        Assert.Empty(stack.GetPages());
        Assert.Equal(4, changes);

        // The second reset brings the count to 5. ClearStackCache then empties the stack without
        // raising an event.
        stack.ResetStack();
        stack.ClearStackCache();
        Assert.Empty(stack.GetPages());
        Assert.Equal(5, changes);
    }

    [Fact]
    public async Task EventAggregator_calls_both_kinds_of_handler_until_unsubscribed()
    {
        var events = new EventAggregator();
        var seen = new List<string>();
        Action<string> handler = s => seen.Add("sync " + s);
        Func<string, Task> asyncHandler = s => { seen.Add("async " + s); return Task.CompletedTask; };
        events.Subscribe(handler);
        events.Subscribe(asyncHandler);

        // Both handlers see "a". After the sync handler is removed, a null string reaches the
        // async one and concatenates to "async ". An int reaches neither string handler.
        await events.PublishAsync("a");
        events.Unsubscribe(handler);
        await events.PublishAsync<string>(null);
        await events.PublishAsync(42);

        Assert.Equal(new[] { "sync a", "async a", "async " }, seen);
    }

    [Fact]
    public async Task GroceryList_merges_same_foods_and_buys_whole_recipe_batches()
    {
        var rice = new FoodViewItem { Id = "rice", Name = "Rice", UnitName = "cup", UnitAmount = 1 };
        var recipe = new RecipeViewItem { Id = "bowl", Name = "Bowl", ServingsInRecipe = 4, Foods = new[] { new FoodViewItem { Id = "rice", Name = "Rice", UnitName = "cup", UnitAmount = 2 } } };
        var presenter = new GroceryListPresenter(FakeValtaVanService.With(recipe));
        var day = new DayMealPlanViewItem
        {
            Meals = new[]
            {
                new MealViewItem
                {
                    Name = "Lunch", Ingredients = new[] { rice },
                    Recipes = new[] { new RecipeServingsAmountViewItem(recipe) { Servings = 3 } }
                }
            }
        };
        // The existing entry starts selected with 1 cup. The merged item it becomes comes back
        // unselected.
        var existing = new Dictionary<string, GroceryItem> { { "rice", new GroceryItem { Id = "rice", Name = "Rice", UnitName = "cup", Value = 1, Selected = true } } };

        // Amount 2 counts the day plan twice.
        var items = await presenter.GenerateGroceryItems(new[] { new PlanSelected { Plan = day, Amount = 2 } }, existing);

        // 1 cup already listed + 1 cup x 2 days + one whole batch (6 servings need 2 batches of 4) x 2 cups.
        var item = Assert.Single(items);
        Assert.Equal(1 + 2 + 4, item.Value);
        Assert.False(item.Selected);
        // Description is the total value followed by the unit name.
        Assert.Equal("7 cup", item.Description);
    }

    [Fact]
    public void Nutrient_lookups_find_every_alias_of_a_nutrient()
    {
        // Keys are TotalLipid, Sugars and Fiber, while the asserts read them through the aliases
        // Fat, FAT and DietaryFiber.
        IDictionary<NutrientType, double?> lookUp = new Dictionary<NutrientType, double?>
        {
            { NutrientType.TotalLipid, 12.346 }, { NutrientType.Sugars, 3.21 }, { NutrientType.Fiber, 4.6 }
        };

        // Default rounding differs by nutrient: 12.346 becomes 12.3 for fat, and 4.6 becomes 5 for
        // fiber. An explicit 2 gives 12.35.
        Assert.Equal(12.3, lookUp.GetValue(NutrientType.Fat));
        Assert.Equal(12.35, lookUp.GetValue(NutrientType.FAT, 2));
        Assert.Equal(5, lookUp.GetValue(NutrientType.DietaryFiber));
        Assert.Null(lookUp.GetValue(NutrientType.Protein));
        Assert.Equal("Added Sugars", lookUp.GetDisplayText(NutrientType.Sugars));
        Assert.Equal("Total Sugars", lookUp.GetDisplayText(NutrientType.Fructose));
        Assert.Equal("g", lookUp.GetUnitOfMeasure(NutrientType.Carbohydrates));
        // 12.346 of total fat is asserted as 18 percent of the daily value.
        Assert.Equal(18, lookUp.GetDailyPercentageValue(NutrientType.TotalFat));
    }

    [Fact]
    public void A_copied_plan_keeps_its_author_and_favorite_and_a_saved_meal_keeps_its_id()
    {
        // The copy constructor must carry Author, EditedBy and IsFavorited so that AreEqual holds,
        // and ToDatabaseModel must keep the meal's Id.
        var plan = new DayMealPlanViewItem { Author = "ann", EditedBy = "bob", IsFavorited = true, Meals = new[] { new MealViewItem { Name = "Lunch" } } };

        Assert.True(new DayMealPlanViewItem(plan).AreEqual(plan));
        Assert.Equal(plan.Meals[0].Id, plan.Meals[0].ToDatabaseModel().Id);
    }

    [Fact]
    public void Fractions_show_the_whole_part_exactly_under_any_culture()
    {
        // The culture is saved and restored in finally, so German formatting does not leak into
        // later tests, which run one at a time in this assembly.
        var culture = CultureInfo.CurrentCulture;
        try
        {
            // 2.3 gives tenths. Under de-DE, whose decimal separator is a comma, 1.5 must still
            // give "1 1/2".
            Assert.Equal("2 3/10", 2.3.ToFraction());
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            Assert.Equal("1 1/2", 1.5.ToFraction());
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    // An IValtaVanService that knows only its recipes.
    public class FakeValtaVanService : DispatchProxy
    {
        /// <summary>
        /// Assigned by With after Create, because DispatchProxy constructs the instance itself.
        /// </summary>
        private IReadOnlyList<RecipeViewItem> _recipes;

        public static IValtaVanService With(params RecipeViewItem[] recipes)
        {
            // Create returns the interface, and the cast through object reaches the proxy instance
            // so the recipes can be stored on it.
            var service = Create<IValtaVanService, FakeValtaVanService>();
            ((FakeValtaVanService)(object)service)._recipes = recipes;
            return service;
        }

        /// <summary>
        /// GetDetailedRecipes returns the stored recipes as a completed task, whatever its
        /// arguments. Any other member throws NotSupportedException naming the method, so a test
        /// that touches it fails.
        /// </summary>
        protected override object Invoke(MethodInfo targetMethod, object[] args) =>
            targetMethod.Name == nameof(IValtaVanService.GetDetailedRecipes)
                ? Task.FromResult(_recipes)
                : throw new NotSupportedException(targetMethod.Name);
    }
}
