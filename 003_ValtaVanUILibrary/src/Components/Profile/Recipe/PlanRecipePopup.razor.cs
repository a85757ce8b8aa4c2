/*
 * The recipe counterpart of PlanIngredientPopup: a recipe's nutrition label on a full-screen page
 * with the main nav hidden, where the servings of a logged or planned recipe can change. Going
 * back blocks zero servings, or else pops the page and passes a changed flag to ChangeMade.
 * The recipe's ingredients come from my recipes, or from the profile of the log's or plan's owner.
 */
using ValtaVan.UILibrary.Components.MainLayout;
using ValtaVan.UILibrary.Models;
using ValtaVan.UILibrary.Services.Interfaces;
using Microsoft.AspNetCore.Components;

namespace ValtaVan.UILibrary.Components.Profile.Recipe
{
    public partial class PlanRecipePopup : ComponentBase
    {
        #region Properties

        [CascadingParameter]
        public MainLayoutWeb MainLayout { get; set; }

        [Parameter]
        public EventCallback<bool> ChangeMade { get; set; }

        [Parameter]
        public RecipeServingsAmountViewItem Recipe { get; set; }

        [Parameter]
        public bool IsReadOnly { get; set; }

        [Parameter]
        public string Username { get; set; }

        #endregion

        #region DI
        [Inject]
        IPageStackService _pageStackService { get; set; }

        [Inject]
        IValtaVanService _valtaVanService { get; set; }

        [Inject]
        IStateService _stateService { get; set; }
        #endregion

        #region Fields
        string _errorMessage = null;
        double _originalServings;
        RecipeViewItem _recipeDetails;
        #endregion

        override protected async Task OnInitializedAsync()
        {
            MainLayout.ShowNav = false;
            _originalServings = Recipe.Servings;

            _recipeDetails = await _valtaVanService.GetRecipeAsync(Recipe.Recipe.Id);
            if (_recipeDetails == null && Username != null)
            {
                _recipeDetails = await _stateService.GetProfileRecipeAsync(Username, Recipe.Recipe.Id);
            }
        }

        public static Dictionary<string, object> GetParameters(EventCallback<bool> changeMade, RecipeServingsAmountViewItem recipe, bool isReadOnly, string username)
        {
            return new Dictionary<string, object>
            {
                    { nameof(ChangeMade), changeMade },
                    { nameof(Recipe), recipe },
                    { nameof(IsReadOnly), isReadOnly },
                    { nameof(Username), username }
            };
        }

        private void SelectionHandler(double servings)
        {
            Recipe.Servings = servings;
        }

        async Task SubmitAsync()
        {
            if (Recipe.Servings == 0)
            {
                _errorMessage = "Servings have to be greater than 0";

                return;
            }

            _pageStackService.PopPage();

            await ChangeMade.InvokeAsync(Recipe.Servings != _originalServings);
        }
    }
}
