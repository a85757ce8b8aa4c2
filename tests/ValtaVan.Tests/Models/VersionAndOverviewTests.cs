/*
 * Checks model rules in plain code, with no app or API started. It covers the minimum-version
 * check of MauiVersionNumber, the overview conversion of recipe and plan hash items, and the
 * detail conversion of a plan's foods.
 */
using ValtaVan.Models.Food;
using ValtaVan.Models.FoodApi;
using ValtaVan.Models.Plan;
using ValtaVan.Models.Recipe;
using ValtaVan.Models.Version;
using ValtaVan.UILibrary.Extensions;
using Xunit;

namespace ValtaVan.Tests.Models;

public class VersionAndOverviewTests
{
    /// <summary>
    /// Major decides first: 3.0 passes against 2.9 although its minor is lower, and 1.9 fails
    /// against 2.0. Only when the majors are equal does the minor decide, so 2.3 passes against 2.3
    /// and 2.2 fails it.
    /// </summary>
    [Theory]
    [InlineData(2, 3, 2, 3, true)]
    [InlineData(3, 0, 2, 9, true)]
    [InlineData(2, 2, 2, 3, false)]
    [InlineData(1, 9, 2, 0, false)]
    public void Version_is_compared_by_major_then_minor(int major, int minor, int requiredMajor, int requiredMinor, bool expected)
    {
        var local = new MauiVersionNumber { Major = major, Minor = minor, PlatformType = PlatformType.Android };

        Assert.Equal(expected, local.IsGreaterThanOrEqualTo(requiredMajor, requiredMinor));
    }

    [Fact]
    public void Version_of_an_unknown_platform_is_never_new_enough()
    {
        // The platform is a cast number, not a named PlatformType, and even 9.9 against 1.0 must
        // then fail.
        var local = new MauiVersionNumber { Major = 9, Minor = 9, PlatformType = (PlatformType)7 };

        Assert.False(local.IsGreaterThanOrEqualTo(1, 0));
    }

    [Fact]
    public void Overview_keeps_the_macro_totals_under_every_alias_and_leaves_missing_ones_empty()
    {
        // The lookup is keyed by TotalLipid, Carbohydrates and Fiber. The overview must answer
        // under Fat, Carbs and DietaryFiber too, and give null for Protein, which the lookup
        // lacks.
        var lookUp = new Dictionary<NutrientType, double?>
        {
            { NutrientType.Calories, 420 }, { NutrientType.TotalLipid, 12 }, { NutrientType.Carbohydrates, 50 },
            { NutrientType.Fiber, 6 }
        };

        var recipe = new RecipeHashItem { Id = "r1", Name = "Bowl", NutrientLookUp = lookUp }.ToOverviewItem();
        var plan = new PlanHashItem { Id = "p1", Name = "Day", NutrientLookUp = lookUp }.ToOverviewItem();

        // Both converted items share the same expectations, so one loop checks each.
        foreach (var overview in new[] { recipe.NutrientLookUp!, plan.NutrientLookUp! })
        {
            Assert.Equal(420, overview[NutrientType.Calories]);
            Assert.Equal(12, overview[NutrientType.Fat]);
            Assert.Equal(50, overview[NutrientType.Carbs]);
            Assert.Equal(6, overview[NutrientType.DietaryFiber]);
            Assert.Null(overview[NutrientType.Protein]);
        }
    }

    [Fact]
    public void Plan_detail_keeps_each_foods_measures()
    {
        var food = new FoodDetailItem { Name = "Rice", FoodMeasures = new[] { new FoodMeasure { UnitName = "cup", Amount = 1, Multiplier = 1.58 } } };
        var plan = new PlanHashItem { Meals = new[] { new MealDetailItem { Foods = new[] { food }, Recipes = Array.Empty<RecipeServingAmountDetail>() } } };

        // Assert.Single on the first food's measures fails if the conversion drops or duplicates a
        // measure.
        var measure = Assert.Single(plan.ToDetailItem().Meals![0].Foods![0].FoodMeasures!);
        Assert.Equal(("cup", 1, 1.58), (measure.UnitName, measure.Amount, measure.Multiplier));
    }
}
