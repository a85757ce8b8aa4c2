/*
 * Static class holding an integer value precision per nutrient type, kept separate from the
 * percentage precision table.
 */
using ValtaVan.Models.FoodApi;

namespace ValtaVan.UILibrary.Models.Dictionaries;

public static class NutrientValuePrecision
{
    /// <summary>
    /// Fats, Starch, Sugar, Iron, Carbohydrate and Protein are 1; Cholesterol, Sodium,
    /// Polysaccharide, Fiber, Calcium, Potassium and Calories are 0.
    /// </summary>
    public static IDictionary<NutrientType, int> LookUp = new Dictionary<NutrientType, int>()
    {
        {NutrientType.MonounsaturatedFat, 1},
        {NutrientType.PolyunsaturatedFat, 1},
        {NutrientType.SaturatedFat, 1},
        {NutrientType.TransFat, 1},
        {NutrientType.Cholesterol, 0},
        {NutrientType.Sodium, 0},
        {NutrientType.Starch, 1},
        {NutrientType.Polysaccharide, 0},
        {NutrientType.Fiber, 0},
        {NutrientType.Sugar, 1},
        {NutrientType.Calcium, 0},
        {NutrientType.Iron, 1},
        {NutrientType.Potassium, 0},
        {NutrientType.Calories, 0},
        {NutrientType.Carbohydrate, 1},
        {NutrientType.Protein, 1},
        {NutrientType.TotalFat, 1},
    };
}
