/*
 * Formats nutrient totals for a footer strip. The markup uses HeaderPosition to show four
 * nutrients: Macros, Micros, or, for any other value, minerals and vitamins. Each one is formatted
 * by GetValueDisplayText.
 */
using Microsoft.AspNetCore.Components;
using ValtaVan.Models.FoodApi;
using ValtaVan.Models.Logging;
using ValtaVan.UILibrary.Extensions;

namespace ValtaVan.UILibrary.Components.UI.Footer
{
    public partial class MultiNutrientTotal
    {
        #region Parameters

        [Parameter]
        public bool AddPadding { get; set; }

        [Parameter]
        public IDictionary<NutrientType, double?>? NutrientLookup { get; set; }

        [Parameter]
        public NutritionHeaderPositionType HeaderPosition { get; set; }

        #endregion Parameters

        private string GetValueDisplayText(NutrientType nutrientType)
        {
            var value = NutrientLookup.GetValue(nutrientType);

            var unitOfMeasure = NutrientLookup.GetUnitOfMeasure(nutrientType);

            // A null value prints as 0, so the section shows 0 followed by the unit rather than a
            // blank.
            return $"{value ?? 0} {unitOfMeasure}";
        }

    }
}
