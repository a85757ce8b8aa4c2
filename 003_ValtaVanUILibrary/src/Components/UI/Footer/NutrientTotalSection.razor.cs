/*
 * One goal-progress cell: the nutrient's value against its goal, with the share of the goal
 * drawn as a pie. A goal of 0 (goals not loaded yet) shows an empty pie.
 */
using Microsoft.AspNetCore.Components;
using ValtaVan.Models.FoodApi;
using ValtaVan.UILibrary.Extensions;

namespace ValtaVan.UILibrary.Components.UI.Footer
{
    public partial class NutrientTotalSection
    {
        #region Parameters

        [Parameter]
        public string Color { get; set; } = string.Empty;

        [Parameter]
        public string Label { get; set; } = string.Empty;

        [Parameter]
        public NutrientType NutrientType { get; set; }

        [Parameter]
        public double Goal { get; set; }

        [Parameter]
        public IDictionary<NutrientType, double?>? NutrientLookup { get; set; }

        #endregion Parameters

        private double GetPercentage()
        {
            var value = NutrientLookup?.GetValue(NutrientType) ?? 0;
            if (Goal <= 0)
            {
                return 0;
            }

            return Math.Min(100, Math.Round(value / Goal * 100));
        }

        private string GetValueDisplayText()
        {
            var value = NutrientLookup?.GetValue(NutrientType) ?? 0;
            var unitOfMeasure = NutrientLookup?.GetUnitOfMeasure(NutrientType);
            return $"{value}/{Math.Round(Goal)} {unitOfMeasure}";
        }
    }
}
