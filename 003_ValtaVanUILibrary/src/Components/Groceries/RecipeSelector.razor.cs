/*
 * Page-stack page that lists the user's recipes and reports the one picked. It hides the main nav
 * on init and loads the recipes through IValtaVanService. It then shows a loader, an empty
 * message, or one RecipeAddRow per recipe. Selecting a row raises OnSelect with that recipe, while
 * the back header pops this page before raising OnBack. GetParameters builds the dictionary a
 * caller passes when pushing this page.
 */
using ValtaVan.UILibrary.Components.MainLayout;
using ValtaVan.UILibrary.Components.Profile.Recipe;
using ValtaVan.UILibrary.Components.UI;
using ValtaVan.UILibrary.Components.UI.Header;
using ValtaVan.UILibrary.Models;
using ValtaVan.UILibrary.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ValtaVan.UILibrary.Components.Groceries
{
    public class RecipeSelector : ComponentBase
    {
        private const string ScopeId = "b-zkibg3qoxo";

        [CascadingParameter]
        public MainLayoutWeb MainLayout { get; set; }

        [Parameter]
        public EventCallback OnBack { get; set; }

        [Parameter]
        public EventCallback<RecipeViewItem> OnSelect { get; set; }

        [Inject]
        private IValtaVanService _valtavanService { get; set; }
        [Inject]
        private IPageStackService _pageStackService { get; set; }

        /// <summary>
        /// Null means the recipes are still loading, while an empty list means they loaded and
        /// there are none. The render treats the two cases differently.
        /// </summary>
        private IReadOnlyList<RecipeViewItem> _myRecipes;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<NavBackHeader>(0);
            builder.AddAttribute(1, "OnBack", EventCallback.Factory.Create(this, Back));
            builder.AddAttribute(2, "Title", "Select Recipe");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
            {
                if (_myRecipes == null)
                {
                    content.OpenComponent<Loading>(4);
                    content.CloseComponent();
                }
                else if (_myRecipes.Count == 0)
                {
                    content.AddMarkupContent(5, "<div class=\"recipe-no-results\" b-zkibg3qoxo>You don't have any recipes</div>");
                }
                else
                {
                    content.AddMarkupContent(6, "<div class=\"recipe-subtitle\" b-zkibg3qoxo>Select to add to grocery list</div>\r\n        ");
                    content.OpenElement(7, "div");
                    content.AddAttribute(8, "class", "recipe-body");
                    content.AddAttribute(9, ScopeId);
                    foreach (var recipe in _myRecipes)
                    {
                        content.OpenComponent<RecipeAddRow>(10);
                        // Each closure gets its own recipe, because foreach declares a fresh
                        // variable per iteration. Selecting a row does not pop this page.
                        content.AddAttribute(11, "OnRowSelect", EventCallback.Factory.Create(this, () => OnSelect.InvokeAsync(recipe)));
                        content.AddAttribute(12, "Name", recipe.Name);
                        content.AddAttribute(13, "RecipeId", recipe.Id);
                        content.CloseComponent();
                    }
                    content.CloseElement();
                }
            }));
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            // Requires a cascaded MainLayoutWeb; this assignment throws without one.
            MainLayout.ShowNav = false;
            _myRecipes = await _valtavanService.GetDetailedRecipes();
        }

        /// <summary>
        /// Keys come from nameof, so they always match the parameter property names Blazor assigns.
        /// </summary>
        public static Dictionary<string, object> GetParameters(
            EventCallback onBack,
            EventCallback<RecipeViewItem> onSelect)
            => new()
            {
                { nameof(OnBack), onBack },
                { nameof(OnSelect), onSelect }
            };

        private async Task Back()
        {
            // Pops the page first and only then awaits OnBack.
            _pageStackService.PopPage();
            await OnBack.InvokeAsync();
        }
    }
}
