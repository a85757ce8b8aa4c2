/*
 * Renders a recipe's ingredients as a vertical list of MacroRowItem rows inside one div. Each
 * row's delete and edit clicks are turned into this component's OnDelete and OnOpen callbacks,
 * with the ingredient's UiId or the ingredient itself as the argument. Recipe and its Foods list
 * must be set before rendering.
 */
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using ValtaVan.Models.Logging;
using ValtaVan.UILibrary.Components.UI;
using ValtaVan.UILibrary.Models;

namespace ValtaVan.UILibrary.Components.Profile.Recipe
{
    public class EditRecipeBody : ComponentBase
    {
        [Parameter]
        public RecipeViewItem Recipe { get; set; }

        [Parameter]
        public EventCallback<string> OnDelete { get; set; }

        [Parameter]
        public EventCallback<FoodViewItem> OnOpen { get; set; }

        [Parameter]
        public bool IsReadOnly { get; set; }

        [Parameter]
        public NutritionHeaderPositionType Position { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "edit-recipe-body");

            // With no foods the loop is skipped and only the empty wrapper div is rendered.
            if (Recipe.Foods.Count > 0)
            {
                foreach (var ingredient in Recipe.Foods)
                {
                    // Sequence numbers are fixed source positions, so they repeat on every loop
                    // pass rather than counting up.
                    builder.OpenComponent<MacroRowItem>(2);
                    builder.AddAttribute(3, "BackgroundColor", "pane-color");
                    builder.AddAttribute(4, "Title", ingredient.Name);
                    builder.AddAttribute(5, "ServingAmount", ingredient.GenerateServingText());
                    // The lambda captures this pass's ingredient, so each row reports its own
                    // UiId.
                    builder.AddAttribute(6, "OnClickDelete", EventCallback.Factory.Create(this, () => OnDelete.InvokeAsync(ingredient.UiId)));
                    builder.AddAttribute(7, "OnClickEdit", EventCallback.Factory.Create(this, () => OnOpen.InvokeAsync(ingredient)));
                    builder.AddAttribute(8, "IsReadOnly", IsReadOnly);
                    // The border is dropped for the row whose Id equals the Id of the list's final
                    // entry.
                    builder.AddAttribute(9, "NoBorder", ingredient.Id == Recipe.Foods.Last().Id);
                    builder.AddAttribute(10, "NutrientLookup", ingredient.NutrientLookUp);
                    builder.AddAttribute(11, "Position", Position);
                    builder.CloseComponent();

                    // A zero-size, overflow-hidden box holds the image, so the browser requests
                    // PhotoUrl while nothing shows on screen.
                    if (ingredient.PhotoUrl is not null)
                    {
                        builder.OpenElement(12, "div");
                        builder.AddAttribute(13, "style", "position: absolute; width: 0; height: 0; overflow: hidden;");
                        builder.OpenElement(14, "img");
                        builder.AddAttribute(15, "src", ingredient.PhotoUrl);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }
            }

            builder.CloseElement();
        }
    }
}
