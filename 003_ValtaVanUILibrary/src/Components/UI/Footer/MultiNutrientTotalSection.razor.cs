/*
 * Holds the title, value text and colour of one nutrient cell. The markup applies Color to both
 * the icon and the label background.
 */
using Microsoft.AspNetCore.Components;

namespace ValtaVan.UILibrary.Components.UI.Footer
{
    public partial class MultiNutrientTotalSection
    {
		#region Parameters

		[Parameter]
        public string? Value { get; set; }
        
        [Parameter]
        public string Title { get; set; } = string.Empty;
        
        [Parameter]
        public string? Color { get; set; }

		#endregion Parameters
	}
}
