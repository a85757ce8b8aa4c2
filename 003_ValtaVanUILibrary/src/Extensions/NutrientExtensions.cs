/*
 * Extension methods over a nutrient-to-amount map. They return rounded amounts or daily-value
 * percentages, or null when the nutrient is absent or has no amount, plus label and unit lookups.
 */
using ValtaVan.Models.FoodApi;
using ValtaVan.UILibrary.Models.Dictionaries;

using System;
using System.Collections.Generic;

namespace ValtaVan.UILibrary.Extensions
{
    internal static class NutrientExtensions
    {
        public static double? GetValue(this IDictionary<NutrientType, double?> nutrientLookUp, NutrientType type, int? precision = null)
        {
            if (!nutrientLookUp.TryGetValue(type, out double? value))
                return null;

            if (value == null)
                return null;

            // Without an explicit precision, the number of decimals comes from the per-nutrient
            // precision table.
            if (precision == null)
                return Math.Round(value ?? 0, NutrientValuePrecision.LookUp[type]);

            return Math.Round(value ?? 0, precision.Value);
        }

        public static double? GetDailyPercentageValue(this IDictionary<NutrientType, double?> nutrientLookUp, NutrientType type)
        {
            if (!nutrientLookUp.TryGetValue(type, out double? value))
                return null;

            if (value == null || NutrientDailyValue.LookUp[type] == null)
                return null;

            // The daily value is already known to be non-null here, so the ?? 1 fallback on the
            // quotient is never reached. An amount of 230 against a daily value of 2300 gives 10
            // before rounding.
            return Math.Round(((value ?? 0) / NutrientDailyValue.LookUp[type] ?? 1) * 100, NutrientPercentagePrecision.LookUp[type]);
        }

        /// <summary>
        /// The map itself is not read; only the static label table is indexed, whether or not the
        /// map holds the nutrient.
        /// </summary>
        public static string GetDisplayText(this IDictionary<NutrientType, double?> nutrientLookUp, NutrientType type)
        {
            return NutrientDisplayText.LookUp[type];
        }

        public static string GetUnitOfMeasure(this IDictionary<NutrientType, double?> nutrientLookUp, NutrientType type)
        {
            return NutrientUnitOfMeasure.LookUp[type];
        }
    }
}
