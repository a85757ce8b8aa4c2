/*
 * Gives a unit label string for each of the seventeen nutrient types, using the same keys as the
 * daily value and precision tables.
 */
using ValtaVan.Models.FoodApi;

namespace ValtaVan.UILibrary.Models.Dictionaries;

public class NutrientUnitOfMeasure
{
    /// <summary>
    /// Labels are plain strings: g for fats, starch, fiber, carbohydrate and protein, mg for
    /// cholesterol and minerals, cal for Calories, and mcg for Sugar.
    /// </summary>
    public static IDictionary<NutrientType, string> LookUp = new Dictionary<NutrientType, string>()
    {
        {NutrientType.MonounsaturatedFat, "g"},
        {NutrientType.PolyunsaturatedFat, "g"},
        {NutrientType.SaturatedFat, "g"},
        {NutrientType.TransFat, "g"},
        {NutrientType.Cholesterol, "mg"},
        {NutrientType.Sodium, "mg"},
        {NutrientType.Starch, "g"},
        {NutrientType.Polysaccharide, "g"},
        {NutrientType.Fiber, "g"},
        {NutrientType.Sugar, "mcg"},
        {NutrientType.Calcium, "mg"},
        {NutrientType.Iron, "mg"},
        {NutrientType.Potassium, "mg"},
        {NutrientType.Calories, "cal"},
        {NutrientType.Carbohydrate, "g"},
        {NutrientType.Protein, "g"},
        {NutrientType.TotalFat, "g"},
    };
}
