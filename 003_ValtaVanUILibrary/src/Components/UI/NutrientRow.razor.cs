/*
 * Renders one line of a nutrition label: the nutrient name, then its value and unit in a
 * fixed-width cell. Indentation, border and the caller's extra style are combined into one inline
 * style attribute.
 */
using ValtaVan.Models.FoodApi;
using ValtaVan.UILibrary.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ValtaVan.UILibrary.Components.UI
{
    public class NutrientRow : ComponentBase
    {
        private const string ScopeId = "b-7k12ofgtxz";

        [Parameter]
        public string DisplayText { get; set; }
        [Parameter]
        public double? NutrientValue { get; set; }
        [Parameter]
        public string UnitOfMeasure { get; set; }
        [Parameter]
        public bool IsIndented { get; set; }
        [Parameter]
        public bool HideBorder { get; set; }
        [Parameter]
        public string Style { get; set; } = string.Empty;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Only a null value hides the row; a value of 0 still renders as "0".
            if (!NutrientValue.HasValue)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "nutrient-row");
            // The three parts are always joined with spaces, even when empty. For example, with
            // only HideBorder set, the style is " border-bottom:none; " with a leading space and a
            // trailing space.
            builder.AddAttribute(2, "style", (IsIndented ? "margin-left: 20px; width: calc(100% - 20px); font-size: var(--sm-text);" : "") + " " + (HideBorder ? "border-bottom:none;" : "") + " " + Style);
            builder.AddAttribute(3, ScopeId);

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "nutrient-row__name");
            builder.AddAttribute(6, ScopeId);
            builder.AddContent(7, DisplayText);
            builder.CloseElement();

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "nutrient-row__values");
            builder.AddAttribute(11, ScopeId);
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "nutrient-row__values-item");
            builder.AddAttribute(14, "style", "width: 90px;");
            builder.AddAttribute(15, ScopeId);
            // The nullable double is boxed and rendered through its string form, so 2.5 shows as
            // "2.5", followed by a space and the unit.
            builder.AddContent(16, NutrientValue);
            builder.AddContent(17, " ");
            builder.AddContent(18, UnitOfMeasure);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
