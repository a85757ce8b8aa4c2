/*
 * Lists a meal's recipes and then its ingredients as MacroRowItem rows, each group ordered by
 * calories from highest to lowest. Each row forwards delete and edit clicks to the parent's
 * callbacks, passing a recipe's Id or an ingredient's UiId for deletion and the whole item for
 * editing. IsReadOnly and Position pass unchanged to every row, and an ingredient with a photo
 * also gets a hidden image so the picture is fetched early.
 */
using ValtaVan.Models.FoodApi;
using ValtaVan.Models.Logging;
using ValtaVan.UILibrary.Components.UI;
using ValtaVan.UILibrary.Extensions;
using ValtaVan.UILibrary.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ValtaVan.UILibrary.Components.Profile.Plan
{
    public class MealBody : ComponentBase
    {
        [Parameter]
        public MealViewItem Meal { get; set; }

        [Parameter]
        public EventCallback<string> OnDeleteRecipe { get; set; }

        [Parameter]
        public EventCallback<string> OnDeleteIngredient { get; set; }

        [Parameter]
        public EventCallback<RecipeServingsAmountViewItem> OnClickOpenRecipe { get; set; }

        [Parameter]
        public EventCallback<FoodViewItem> OnClickOpenIngredient { get; set; }

        [Parameter]
        public bool IsReadOnly { get; set; }

        [Parameter]
        public NutritionHeaderPositionType Position { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "border-top: 1px solid var(--primary-outline);");

            // Calories are read through NutrientExtensions.GetValue with 0 as its last argument;
            // items with equal calories keep their stored order because OrderByDescending is a
            // stable sort.
            var sortedRecipes = Meal.Recipes
                .OrderByDescending(r => NutrientExtensions.GetValue(r.NutrientLookUp, NutrientType.Calories, 0));
            foreach (var recipe in sortedRecipes)
            {
                // The label is chosen from the exact value, so 1 gives "1 serving", while 2.333 is
                // shown as "2.33 servings" after rounding to two places.
                var servingLabel = recipe.Servings == 1 ? "serving" : "servings";

                // Every row in the loop reuses the same sequence numbers, which is how Blazor
                // expects repeated content from one source position; with no key, rows are matched
                // by their position rather than by item.
                builder.OpenComponent<MacroRowItem>(2);
                builder.AddAttribute(3, "BackgroundColor", "pane-color");
                builder.AddAttribute(4, "Title", recipe.Name);
                builder.AddAttribute(5, "ServingAmount", $"{Math.Round(recipe.Servings, 2)} " + servingLabel);
                // foreach gives each iteration its own variable, so each row's callbacks act on
                // that row's own recipe.
                builder.AddAttribute(6, "OnClickDelete", EventCallback.Factory.Create(this, () => OnDeleteRecipe.InvokeAsync(recipe.Id)));
                builder.AddAttribute(7, "OnClickEdit", EventCallback.Factory.Create(this, () => OnClickOpenRecipe.InvokeAsync(recipe)));
                builder.AddAttribute(8, "IsReadOnly", IsReadOnly);
                builder.AddAttribute(9, "NutrientLookup", recipe.NutrientLookUp);
                builder.AddAttribute(10, "Position", Position);
                builder.CloseComponent();
            }

            var sortedIngredients = Meal.Ingredients
                .OrderByDescending(i => NutrientExtensions.GetValue(i.NutrientLookUp, NutrientType.Calories, 0));
            foreach (var ingredient in sortedIngredients)
            {
                builder.OpenComponent<MacroRowItem>(11);
                builder.AddAttribute(12, "BackgroundColor", "pane-color");
                builder.AddAttribute(13, "Title", ingredient.Name);
                builder.AddAttribute(14, "BrandName", ingredient.BrandName);
                builder.AddAttribute(15, "ServingAmount", ingredient.GenerateServingText());
                // Ingredients are deleted by UiId, while recipes are deleted by Id.
                builder.AddAttribute(16, "OnClickDelete", EventCallback.Factory.Create(this, () => OnDeleteIngredient.InvokeAsync(ingredient.UiId)));
                builder.AddAttribute(17, "OnClickEdit", EventCallback.Factory.Create(this, () => OnClickOpenIngredient.InvokeAsync(ingredient)));
                builder.AddAttribute(18, "IsReadOnly", IsReadOnly);
                builder.AddAttribute(19, "NutrientLookup", ingredient.NutrientLookUp);
                builder.AddAttribute(20, "Position", Position);
                builder.CloseComponent();

                // Hidden image so the photo is preloaded
                if (ingredient.PhotoUrl != null)
                {
                    // A zero-sized, overflow-hidden wrapper keeps the image out of the layout
                    // while the browser still loads its source.
                    builder.OpenElement(21, "div");
                    builder.AddAttribute(22, "style", "position: absolute; width: 0; height: 0; overflow: hidden;");
                    builder.OpenElement(23, "img");
                    builder.AddAttribute(24, "src", ingredient.PhotoUrl);
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
        }
    }
}
