/*
 * Builds the footer of the recipe edit page: a "Per Serving" label, a scrollable nutrient total
 * and a row of three indicator dots, all passed as ChildContent to EditPageFooterWrapper. When the
 * nutrient total reports a new header position, it is forwarded to the parent through
 * OnNutritionPositionChange. The dots only move once the parent passes the new value back in as
 * HeaderPosition.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using ValtaVan.Models.FoodApi;
using ValtaVan.Models.Logging;
using ValtaVan.UILibrary.Components.UI.Footer;

namespace ValtaVan.UILibrary.Components.Profile.Recipe
{
    public class EditRecipeFooter : ComponentBase
    {
        /// <summary>
        /// Inline style that marks the dot for the current position; inactive dots get an empty
        /// style.
        /// </summary>
        private const string ActiveDotStyle = "background-color: var(--main-text);";

        [Parameter]
        public IDictionary<NutrientType, double?> NutrientLookUp { get; set; }

        [Parameter]
        public EventCallback<NutritionHeaderPositionType> OnNutritionPositionChange { get; set; }

        [Parameter]
        public NutritionHeaderPositionType HeaderPosition { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The fragment reads the parameters when the wrapper renders it, so it always shows
            // the current NutrientLookUp and HeaderPosition.
            RenderFragment childContent = content =>
            {
                content.AddMarkupContent(0, "<div style=\"padding-left: 15px; font-size: var(--md-text); font-weight: 500; color: var(--main2-text);\">Per Serving</div>");

                content.OpenElement(1, "div");
                content.AddAttribute(2, "class", "container");

                content.OpenComponent<RecipeScrollableNutrientTotal>(3);
                content.AddAttribute(4, "NutrientLookup", NutrientLookUp);
                content.AddAttribute(5, "OnNutritonPositionChange",
                    EventCallback.Factory.Create<NutritionHeaderPositionType>(this, position => NutritionPositionChange(position)));
                content.AddAttribute(6, "Position", HeaderPosition);
                content.CloseComponent();

                content.OpenElement(7, "div");
                content.AddAttribute(8, "class", "dots");

                // The dots follow the order Normal, Detailed, SpecialDiet. A HeaderPosition that
                // is none of these leaves all three inactive.
                content.OpenElement(9, "div");
                content.AddAttribute(10, "class", "dot");
                content.AddAttribute(11, "style", HeaderPosition == NutritionHeaderPositionType.Normal ? ActiveDotStyle : "");
                content.CloseElement();

                content.OpenElement(12, "div");
                content.AddAttribute(13, "class", "dot");
                content.AddAttribute(14, "style", HeaderPosition == NutritionHeaderPositionType.Detailed ? ActiveDotStyle : "");
                content.CloseElement();

                content.OpenElement(15, "div");
                content.AddAttribute(16, "class", "dot");
                content.AddAttribute(17, "style", HeaderPosition == NutritionHeaderPositionType.SpecialDiet ? ActiveDotStyle : "");
                content.CloseElement();

                content.CloseElement();
                content.CloseElement();
            };

            builder.OpenComponent<EditPageFooterWrapper>(0);
            builder.AddAttribute(1, "ChildContent", childContent);
            builder.CloseComponent();
        }

        /// <summary>
        /// Awaits the parent's callback so that the render triggered by the event runs after the
        /// parent has handled the new position.
        /// </summary>
        private async Task NutritionPositionChange(NutritionHeaderPositionType position)
        {
            await OnNutritionPositionChange.InvokeAsync(position);
        }
    }
}
