/*
 * One recipe row of a recipe list: the recipe's photo (an icon when it has none), its name, the
 * servings when given, and a "+" quick-add button only when the parent handles OnQuickAdd. A click
 * on the row raises OnRowSelect.
 */
using ValtaVan.Models.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ValtaVan.UILibrary.Components.Profile.Recipe
{
    public class RecipeAddRow : ComponentBase
    {
        [Parameter] public EventCallback OnQuickAdd { get; set; }
        [Parameter] public EventCallback OnRowSelect { get; set; }
        [Parameter] public string RecipeId { get; set; }
        [Parameter] public string Name { get; set; }
        [Parameter] public double? Servings { get; set; }

        /// <summary>
        /// Set by the img's onerror; while true, the row draws the bowl icon instead of requesting
        /// the image.
        /// </summary>
        private bool _imageFailedToLoad;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "recent-row");
            // Clicks anywhere on the row land here, except those stopped at the quick-add button.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnRowSelect.InvokeAsync()));

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "recent-row__image");
            if (_imageFailedToLoad)
            {
                builder.AddMarkupContent(5, "<span class=\"fas fa-bowl-rice fa-2x\"></span>");
            }
            else
            {
                builder.OpenElement(6, "img");
                // The URL is ImageStoreUrl plus "/{RecipeId}.jpg", with "?v=" and ticks once
                // RenewCache ran for that id, so a new upload is fetched fresh. RecipeId must not
                // be null: ToImageUrl uses it as a ConcurrentDictionary key, which throws on null.
                builder.AddAttribute(7, "src", RecipeId.ToImageUrl());
                // The callback's receiver is this component, so setting the flag re-renders it and
                // the icon replaces the broken image.
                builder.AddAttribute(8, "onerror", EventCallback.Factory.Create<ErrorEventArgs>(this, () => _imageFailedToLoad = true));
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "recent-row__description");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "recent-row__name");
            builder.AddContent(13, Name);
            builder.CloseElement();
            if (Servings != null)
            {
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "recent-row__servings");
                // Uses the plural for every value but 1: 1 gives "1 serving", 0.5 gives "0.5
                // servings"; the number is formatted with the current culture.
                builder.AddContent(16, $"{Servings} {(Servings == 1 ? "serving" : "servings")}");
                builder.CloseElement();
            }
            builder.CloseElement();

            if (OnQuickAdd.HasDelegate)
            {
                builder.OpenElement(17, "button");
                builder.AddAttribute(18, "class", "plus-button");
                builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnQuickAdd.InvokeAsync()));
                // Stops the click from bubbling to the row's onclick, so quick add does not also
                // raise OnRowSelect.
                builder.AddEventStopPropagationAttribute(20, "onclick", true);
                builder.AddMarkupContent(21, "<span class=\"fas fa-plus fa-lg\"></span>");
                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }
}
