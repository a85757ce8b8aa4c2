/*
 * Static tables of daily amounts per nutrient type, shared by every caller through public static
 * fields. LookUp covers seventeen nutrient types and holds null where no daily amount is set.
 * DefaultGoalsLookUp repeats its twelve non-null entries, with the same numbers, as plain doubles.
 */
using ValtaVan.Models.FoodApi;

namespace ValtaVan.UILibrary.Models.Dictionaries;

public class NutrientDailyValue
{
    /// <summary>
    /// A null entry, as for the fat subtypes and Polysaccharide, marks a nutrient with no daily
    /// amount; the key is still present, so a lookup finds it and returns null.
    /// </summary>
    public static IDictionary<NutrientType, double?> LookUp = new Dictionary<NutrientType, double?>()
    {
        {NutrientType.MonounsaturatedFat, null},
        {NutrientType.PolyunsaturatedFat, null},
        {NutrientType.SaturatedFat, null},
        {NutrientType.TransFat, null},
        {NutrientType.Cholesterol, 300},
        {NutrientType.Sodium, 2300},
        {NutrientType.Starch, 28},
        {NutrientType.Polysaccharide, null},
        {NutrientType.Fiber, 50},
        {NutrientType.Sugar, 20},
        {NutrientType.Calcium, 1300},
        {NutrientType.Iron, 18},
        {NutrientType.Potassium, 4700},
        {NutrientType.Calories, 2000},
        {NutrientType.Carbohydrate, 278},
        {NutrientType.Protein, 100},
        {NutrientType.TotalFat, 67},
    };

    public static IDictionary<NutrientType, double> DefaultGoalsLookUp = new Dictionary<NutrientType, double>
    {
        { NutrientType.Calories, 2000 },
        { NutrientType.TotalFat, 67 },
        { NutrientType.Carbohydrate, 278 },
        { NutrientType.Protein, 100 },
        { NutrientType.Sodium, 2300 },
        { NutrientType.Cholesterol, 300 },
        { NutrientType.Fiber, 50 },
        { NutrientType.Starch, 28 },
        { NutrientType.Calcium, 1300 },
        { NutrientType.Sugar, 20 },
        { NutrientType.Potassium, 4700 },
        { NutrientType.Iron, 18 },
    };
}
