/*
 * The recipe page's nutrient header: ScrollableNutrientTotal over a recipe's per-serving values,
 * measured against my own goals, keeping its panel in RecipeHeaderPosition instead of the
 * position that logs and templates share.
 */
using ValtaVan.Models.Logging;
using ValtaVan.UILibrary.Extensions;
using ValtaVan.UILibrary.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;

namespace ValtaVan.UILibrary.Components.UI.Footer
{
    public class RecipeScrollableNutrientTotal : ScrollableNutrientTotal
    {
        [CascadingParameter]
        private Task<AuthenticationState> RecipeAuthenticationState { get; set; }

        [Inject]
        private IDaySelectionService _recipeDaySelectionService { get; set; }

        protected override async Task OnParametersSetAsync()
        {
            Username ??= (await RecipeAuthenticationState).User.Claims.ToUser().Username;
        }

        public override async Task OnNutritionScrolling(string position)
        {
            var enumPosition = Enum.Parse<NutritionHeaderPositionType>(position);

            _recipeDaySelectionService.RecipeHeaderPosition = enumPosition;

            await OnNutritonPositionChange.InvokeAsync(enumPosition);
        }
    }
}
