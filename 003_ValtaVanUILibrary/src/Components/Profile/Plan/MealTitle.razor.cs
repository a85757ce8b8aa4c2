/*
 * Renders a meal heading. The meal's name is a clickable title that raises OnTitleClick, and
 * unless IsReadOnly is set, a plus button raises OnAdd. A backdrop div follows the heading.
 * Neither callback carries data, so the parent tells the two actions apart only by which callback
 * fires.
 */
using ValtaVan.UILibrary.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ValtaVan.UILibrary.Components.Profile.Plan
{
    public class MealTitle : ComponentBase
    {
        private const string ScopeId = "b-iw67fh3qpg";

        [Parameter]
        public MealViewItem Meal { get; set; }
        [Parameter]
        public EventCallback OnAdd { get; set; }
        [Parameter]
        public EventCallback OnTitleClick { get; set; }
        [Parameter]
        public bool IsReadOnly { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container");
            builder.AddAttribute(2, ScopeId);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "meal-title");
            builder.AddAttribute(5, ScopeId);

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "meal-title__title");
            // The mouse event arguments are discarded, and OnTitleClick is invoked with no value.
            builder.AddAttribute(8, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => OnTitleClick.InvokeAsync()));
            builder.AddAttribute(9, ScopeId);
            builder.AddContent(10, Meal.Name);
            builder.CloseElement();

            // When IsReadOnly is true, the button and sequences 11–15 are skipped, so nothing in
            // this component can raise OnAdd.
            if (!IsReadOnly)
            {
                builder.OpenElement(11, "button");
                builder.AddAttribute(12, "class", "addfood-button");
                builder.AddAttribute(13, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => OnAdd.InvokeAsync()));
                builder.AddAttribute(14, ScopeId);
                // Raw markup does not go through AddAttribute, so ScopeId is interpolated into the
                // tag by hand. Without it, scoped styles would not reach the icon span.
                builder.AddMarkupContent(15, $"<span class=\"fas fa-plus\" {ScopeId}></span>");
                builder.CloseElement();
            }

            builder.CloseElement();

            // The backdrop is a sibling of the meal-title div, inside the outer container.
            builder.AddMarkupContent(16, $"<div class=\"meal-title__backdrop\" {ScopeId}></div>");
            builder.CloseElement();
        }
    }
}
