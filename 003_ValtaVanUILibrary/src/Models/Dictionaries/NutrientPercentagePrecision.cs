/*
 * Maps each nutrient type to a small integer precision, keyed by the same seventeen nutrient types
 * as the daily value, unit and value precision tables.
 */
using ValtaVan.Models.FoodApi;

namespace ValtaVan.UILibrary.Models.Dictionaries;

public class NutrientPercentagePrecision
{
    /// <summary>
    /// Sugar, Calcium and Iron are 1 and every other entry is 0; reading a type that is not a key
    /// through the indexer throws KeyNotFoundException.
    /// </summary>
    public static IDictionary<NutrientType, int> LookUp = new Dictionary<NutrientType, int>()
    {
        {NutrientType.MonounsaturatedFat, 0},
        {NutrientType.PolyunsaturatedFat, 0},
        {NutrientType.SaturatedFat, 0},
        {NutrientType.TransFat, 0},
        {NutrientType.Cholesterol, 0},
        {NutrientType.Sodium, 0},
        {NutrientType.Starch, 0},
        {NutrientType.Polysaccharide, 0},
        {NutrientType.Fiber, 0},
        {NutrientType.Sugar, 1},
        {NutrientType.Calcium, 1},
        {NutrientType.Iron, 1},
        {NutrientType.Potassium, 0},
        {NutrientType.Calories, 0},
        {NutrientType.Carbohydrate, 0},
        {NutrientType.Protein, 0},
        {NutrientType.TotalFat, 0},
    };
}
