/*
 * Renders one row of a plan overview: a title above a NutrientTotal that shows calories, protein,
 * carbs and fat. All four values are passed straight through from parameters. The whole column is
 * one click target that raises OnClickEdit, and the outer row takes its inline style from Style.
 * The component holds no state and does no calculation.
 */
using ValtaVan.Models.Feed;
using ValtaVan.UILibrary.Components.UI.Footer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ValtaVan.UILibrary.Components.Profile.Plan
{
    public class UIPlanOverviewItem : ComponentBase
    {
        private const string ScopeId = "b-xy2aqn2a37";

        [Parameter]
        public string Title { get; set; }
        [Parameter]
        public double Calories { get; set; }
        [Parameter]
        public double Protein { get; set; }
        [Parameter]
        public double Carbs { get; set; }
        [Parameter]
        public double Fat { get; set; }
        [Parameter]
        public string Style { get; set; }
        [Parameter]
        public EventCallback OnClickEdit { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "macro-row");
            // A null Style is turned into an empty string, so the style attribute always receives
            // a string value.
            builder.AddAttribute(2, "style", Style ?? "");
            builder.AddAttribute(3, ScopeId);

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "macro-row__column");
            // A click anywhere in the column, on the title or on the totals, raises OnClickEdit
            // with no arguments.
            builder.AddAttribute(6, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClickEdit.InvokeAsync()));
            builder.AddAttribute(7, ScopeId);

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "macro-row__title");
            builder.AddAttribute(10, ScopeId);
            builder.AddContent(11, Title);
            builder.CloseElement();

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "macro-row__macros");
            builder.AddAttribute(14, ScopeId);
            // The four values are handed over exactly as received. Any rounding or formatting
            // happens in NutrientTotal, not here.
            builder.OpenComponent<NutrientTotal>(15);
            builder.AddAttribute(16, "Calories", Calories);
            builder.AddAttribute(17, "Protein", Protein);
            builder.AddAttribute(18, "Carbs", Carbs);
            builder.AddAttribute(19, "Fat", Fat);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
