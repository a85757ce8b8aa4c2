/*
 * A compact strip of calories, protein, carbs and fat, as the callers have rounded them.
 */
using Microsoft.AspNetCore.Components;

namespace ValtaVan.UILibrary.Components.UI.Footer
{
    public partial class NutrientTotal
    {
        #region Parameters

        [Parameter]
        public double Calories { get; set; }

        [Parameter]
        public double Protein { get; set; }

        [Parameter]
        public double Carbs { get; set; }

        [Parameter]
        public double Fat { get; set; }

        #endregion Parameters
    }
}
