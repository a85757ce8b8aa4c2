/*
 * Holds static tables that map nutrient kinds to display labels. One full table serves nutrition
 * listings and a shorter one gives compact labels for goals. Both are public mutable static fields
 * shared by every caller.
 */
using ValtaVan.Models.FoodApi;
using System.Collections.Generic;

namespace ValtaVan.UILibrary.Models.Dictionaries
{
    public class NutrientDisplayText
    {
        /// <summary>
        /// The constructor does nothing; all data lives in the static tables.
        /// </summary>
        public NutrientDisplayText()
        {

        }

        /// <summary>
        /// Unknown maps to a null label, so GetDisplayText returns null for it rather than
        /// throwing.
        /// </summary>
        public static IDictionary<NutrientType, string> LookUp = new Dictionary<NutrientType, string>
        {
            { NutrientType.SaturatedFat, "Saturated Fat" },
            { NutrientType.PolyunsaturatedFat, "Polyunsaturated Fat" },
            { NutrientType.MonounsaturatedFat, "Monounsaturated Fat" },
            { NutrientType.TransFat, "Trans Fat" },
            { NutrientType.Cholesterol, "Cholesterol" },
            { NutrientType.Sodium, "Sodium" },
            { NutrientType.DietaryFiber, "Dietary Fiber" },
            { NutrientType.TotalSugars, "Total Sugars" },
            { NutrientType.AddedSugars, "Added Sugars" },
            { NutrientType.VitaminD, "Vitamin D" },
            { NutrientType.Calcium, "Calcium" },
            { NutrientType.Iron, "Iron" },
            { NutrientType.Potassium, "Potassium" },
            { NutrientType.Calories, "Calories" },
            { NutrientType.TotalCarbohydrate, "Total Carbohydrate" },
            { NutrientType.Protein, "Protein" },
            { NutrientType.TotalFat, "Total Fat" },
            { NutrientType.Unknown, null }
        };

        /// <summary>
        /// Covers fewer kinds than LookUp, with no fat subtypes, total sugars or Unknown, so
        /// indexing it with those keys throws KeyNotFoundException.
        /// </summary>
        public static IDictionary<NutrientType, string> GoalLookUp = new Dictionary<NutrientType, string>
        {
            { NutrientType.Cholesterol, "Cholesterol" },
            { NutrientType.Sodium, "Sodium" },
            { NutrientType.DietaryFiber, "Fiber" },
            { NutrientType.AddedSugars, "Added Sugars" },
            { NutrientType.VitaminD, "Vitamin D" },
            { NutrientType.Calcium, "Calcium" },
            { NutrientType.Iron, "Iron" },
            { NutrientType.Potassium, "Potassium" },
            { NutrientType.Calories, "Calories" },
            { NutrientType.TotalCarbohydrate, "Carbs" },
            { NutrientType.Protein, "Protein" },
            { NutrientType.TotalFat, "Fat" },
        };
    }
}
