/*
 * A recipe tile of a two-column grid: the recipe's photo (an icon when it has none), its name and
 * its calories and macros. A click raises OnSelected. Callers pad an odd count themselves.
 */
using ValtaVan.Models.Extensions;
using ValtaVan.UILibrary.Components.UI.Footer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ValtaVan.UILibrary.Components.Profile.Recipe
{
    public class RecipePhotoDisplay : ComponentBase
    {
        [Parameter] public EventCallback OnSelected { get; set; }
        [Parameter] public string RecipeName { get; set; }
        [Parameter] public string RecipeId { get; set; }
        [Parameter] public double Calories { get; set; }
        [Parameter] public double Protein { get; set; }
        [Parameter] public double Carbs { get; set; }
        [Parameter] public double Fat { get; set; }

        /// <summary>
        /// Becomes true when the img fails to load; the tile then shows the bowl icon.
        /// </summary>
        private bool _imageFailedToLoad;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "recipe-photo");
            // The whole tile, photo, name and totals together, is one click target.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSelected.InvokeAsync()));

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "recipe-photo__image");
            if (_imageFailedToLoad)
            {
                builder.AddMarkupContent(5, "<span class=\"fas fa-bowl-rice fa-3x\"></span>");
            }
            else
            {
                builder.OpenElement(6, "img");
                // Same image URL as the recipe rows: ImageStoreUrl, "/{RecipeId}.jpg", and a "?v="
                // suffix after RenewCache for this id. RecipeId must not be null, since ToImageUrl
                // uses it as a dictionary key.
                builder.AddAttribute(7, "src", RecipeId.ToImageUrl());
                // The receiver is this component, so the flag change triggers a re-render that
                // swaps in the icon.
                builder.AddAttribute(8, "onerror", EventCallback.Factory.Create<ErrorEventArgs>(this, () => _imageFailedToLoad = true));
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "recipe-photo__name");
            builder.AddContent(11, RecipeName);
            builder.CloseElement();

            // The values pass to NutrientTotal unchanged; this component does no rounding or unit
            // conversion.
            builder.OpenComponent<NutrientTotal>(12);
            builder.AddAttribute(13, "Calories", Calories);
            builder.AddAttribute(14, "Protein", Protein);
            builder.AddAttribute(15, "Carbs", Carbs);
            builder.AddAttribute(16, "Fat", Fat);
            builder.CloseComponent();

            builder.CloseElement();
        }
    }
}
