/*
 * Renders the footer of a day meal-plan editor inside EditPageFooterWrapper: a
 * ScrollableNutrientTotal that shows the nutrient totals, then a row of three indicator dots. When
 * the child reports a new header position, NutritionPositionChange passes it up to the parent
 * through OnNutritionPositionChange. The dot highlight depends only on HeaderPosition, so it moves
 * once the parent passes the new value back in. The component keeps no state of its own, and each
 * render reads only its parameters.
 */
using ValtaVan.Models.FoodApi;
using ValtaVan.Models.Logging;
using ValtaVan.UILibrary.Components.UI.Footer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ValtaVan.UILibrary.Components.Profile.Plan
{
    public class EditDayMealPlanFooter : ComponentBase
    {
        /// <summary>
        /// Added as a bare, valueless attribute on each element so that this component's scoped CSS
        /// selectors match them. The other components here use their own values in the same way.
        /// </summary>
        private const string ScopeId = "b-g9tbeymu12";
        private const string ActiveDotStyle = "background-color: var(--main-text);";

        /// <summary>
        /// The array order sets the left-to-right order of the dots. If HeaderPosition is none of
        /// these three values, no dot is highlighted.
        /// </summary>
        private static readonly NutritionHeaderPositionType[] DotPositions =
        {
            NutritionHeaderPositionType.Left,
            NutritionHeaderPositionType.Center,
            NutritionHeaderPositionType.Right
        };

        [Parameter]
        public IDictionary<NutrientType, double?> NutrientLookUp { get; set; }
        [Parameter]
        public EventCallback<NutritionHeaderPositionType> OnNutritionPositionChange { get; set; }
        [Parameter]
        public NutritionHeaderPositionType HeaderPosition { get; set; }
        [Parameter]
        public string Username { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<EditPageFooterWrapper>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(2, "div");
                content.AddAttribute(3, "class", "container");
                content.AddAttribute(4, ScopeId);

                content.OpenComponent<ScrollableNutrientTotal>(5);
                content.AddAttribute(6, "NutrientLookup", NutrientLookUp);
                // The callback is created with this as receiver, so this component is re-rendered
                // after a position change is handled.
                content.AddAttribute(7, "OnNutritonPositionChange",
                    EventCallback.Factory.Create<NutritionHeaderPositionType>(this, NutritionPositionChange));
                content.AddAttribute(8, "Position", HeaderPosition);
                content.AddAttribute(9, "Username", Username);
                content.CloseComponent();

                content.OpenElement(10, "div");
                content.AddAttribute(11, "class", "dots");
                content.AddAttribute(12, ScopeId);
                // The same sequence numbers 13–16 are reused for every dot because they identify a
                // source position, not an element instance.
                foreach (var position in DotPositions)
                {
                    content.OpenElement(13, "div");
                    content.AddAttribute(14, "class", "dot");
                    // For example, with HeaderPosition Center the middle dot gets ActiveDotStyle
                    // and the left and right dots get an empty style.
                    content.AddAttribute(15, "style", HeaderPosition == position ? ActiveDotStyle : "");
                    content.AddAttribute(16, ScopeId);
                    content.CloseElement();
                }
                content.CloseElement();

                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        private async Task NutritionPositionChange(NutritionHeaderPositionType position)
        {
            // If the parent bound no handler, the default EventCallback has no delegate and the
            // call completes without doing anything.
            await OnNutritionPositionChange.InvokeAsync(position);
        }
    }
}
