/*
 * Collects the first part of a new recipe: its name, its servings, and checkbox choices from the
 * diet and category lists held in one RecipePublishInfo. It then hands that object to the
 * EditRecipe page. Each input writes straight into _recipePublishInfo through its ValueChanged
 * callback or checkbox binder, so nothing is checked until Continue is pressed. SubmitAddModal
 * then either stores the first failing check's message, which the next render shows above the
 * button, or pushes EditRecipe onto the page stack. The header's back arrow reports false to
 * OnBack and pops this page, while a back from EditRecipe reports true.
 */
using ValtaVan.Models.Feed;
using ValtaVan.UILibrary.Components.UI;
using ValtaVan.UILibrary.Components.UI.Header;
using ValtaVan.UILibrary.Extensions;
using ValtaVan.UILibrary.Models;
using ValtaVan.UILibrary.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ValtaVan.UILibrary.Components.Profile.Recipe
{
    public class NewRecipeStep1 : ComponentBase
    {
        [CascadingParameter]
        private Task<AuthenticationState> AuthenticationState { get; set; }
        [CascadingParameter]
        private MainLayout.MainLayoutWeb MainLayout { get; set; }
        [Parameter]
        public EventCallback<bool> OnBack { get; set; }
        [Inject]
        private IPageStackService _pageStackService { get; set; }
        [Parameter]
        public bool CameFromSearchToAdd { get; set; }
        /// <summary>
        /// This is the single model the whole form reads and writes. Its Diets and Categories lists
        /// drive the two checkbox loops, and this same instance is passed on to EditRecipe.
        /// </summary>
        private RecipePublishInfo _recipePublishInfo = new RecipePublishInfo();
        /// <summary>
        /// When this is null, no error box is rendered. Only SubmitAddModal sets it, and nothing
        /// here clears it, so a message stays until a later failed check replaces it.
        /// </summary>
        private string? _addModalErrorMessage;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<NavBackHeader>(0);
            builder.AddAttribute(1, "OnBack", EventCallback.Factory.Create(this, Back));
            builder.AddAttribute(2, "Title", "New recipe");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(4, "div");
                content.AddAttribute(5, "b-mh772xug87");
                content.AddMarkupContent(6, "<div style=\"font-size:var(--sm-text); color:grey; padding:10px;\" b-mh772xug87>* Indicates required</div>\r\n        ");

                content.OpenComponent<TextInput>(7);
                content.AddAttribute(8, "Label", "Name *");
                content.AddAttribute(9, "Placeholder", "e.g. Apple Pie");
                content.AddAttribute(10, "Value", _recipePublishInfo.RecipeName);
                // Stores the typed name in the model. The box reads it back through Value on the
                // next render.
                content.AddAttribute(11, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _recipePublishInfo.RecipeName = value));
                content.CloseComponent();
                content.AddMarkupContent(12, "\r\n        ");

                content.OpenComponent<IntInput>(13);
                content.AddAttribute(14, "Label", "Servings per recipe *");
                content.AddAttribute(15, "Value", _recipePublishInfo.RecipeServings);
                // Servings arrive as an int from IntInput. Whether the value is above zero is
                // checked only on submit.
                content.AddAttribute(16, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _recipePublishInfo.RecipeServings = value));
                content.CloseComponent();
                content.CloseElement();

                content.AddMarkupContent(17, "\r\n\r\n    ");
                content.AddMarkupContent(18, "<div class=\"diet-main-header\" b-mh772xug87>Help users find your recipe</div>\r\n    ");
                content.AddMarkupContent(19, "<div class=\"diet-header\" b-mh772xug87>What diet is this recipe considered?</div>\r\n    ");

                content.OpenElement(20, "div");
                content.AddAttribute(21, "class", "checkboxes");
                content.AddAttribute(22, "b-mh772xug87");
                // Renders one checkbox per entry in Diets, and its binder writes IsChecked
                // straight onto that entry. Nothing limits how many can be ticked here; the
                // three-diet cap is applied only in SubmitAddModal.
                foreach (var diet in _recipePublishInfo.Diets)
                {
                    content.OpenElement(23, "div");
                    content.AddAttribute(24, "class", "custom-checkbox");
                    content.AddAttribute(25, "b-mh772xug87");

                    content.OpenElement(26, "input");
                    content.AddAttribute(27, "class", "mycheckbox");
                    content.AddAttribute(28, "type", "checkbox");
                    // diet.Id serves as the input's id and as the "for" of both labels, so
                    // clicking the empty styled box or the name label toggles this checkbox. The
                    // ids must differ across all diets and categories for each label to hit its
                    // own box.
                    content.AddAttribute(29, "id", diet.Id);
                    content.AddAttribute(30, "checked", BindConverter.FormatValue(diet.IsChecked, culture: null));
                    content.AddAttribute(31, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => diet.IsChecked = value, diet.IsChecked, culture: null));
                    // Declares that the onchange binder updates "checked", so the rendered tick
                    // and diet.IsChecked stay consistent.
                    content.SetUpdatesAttributeName("checked");
                    content.AddAttribute(32, "b-mh772xug87");
                    content.CloseElement();
                    content.AddMarkupContent(33, "\r\n                ");

                    content.OpenElement(34, "label");
                    content.AddAttribute(35, "class", "checkbox-label");
                    content.AddAttribute(36, "for", diet.Id);
                    content.AddAttribute(37, "b-mh772xug87");
                    content.CloseElement();
                    content.AddMarkupContent(38, "\r\n                ");

                    content.OpenElement(39, "label");
                    content.AddAttribute(40, "class", "mycheckbox-label");
                    content.AddAttribute(41, "for", diet.Id);
                    content.AddAttribute(42, "b-mh772xug87");
                    content.AddContent(43, diet.Name);
                    content.OpenElement(44, "span");
                    content.AddAttribute(45, "class", "custom-checkbox__abbr");
                    content.AddAttribute(46, "b-mh772xug87");
                    // Shows DietLookup's short form of the diet type after its name.
                    content.AddContent(47, DietLookup.ToAbbreviation(diet.DietType));
                    content.CloseElement();
                    content.CloseElement();

                    content.CloseElement();
                }
                content.CloseElement();

                content.AddMarkupContent(48, "\r\n\r\n    ");
                content.AddMarkupContent(49, "<div class=\"foodtype-header\" b-mh772xug87>What food category is this recipe considered?</div>\r\n    ");

                content.OpenElement(50, "div");
                content.AddAttribute(51, "class", "checkboxes");
                content.AddAttribute(52, "b-mh772xug87");
                // Mirrors the diet loop, with the same id and label wiring, but shows no
                // abbreviation. Ticks are written to category.IsChecked.
                foreach (var category in _recipePublishInfo.Categories)
                {
                    content.OpenElement(53, "div");
                    content.AddAttribute(54, "class", "custom-checkbox");
                    content.AddAttribute(55, "b-mh772xug87");

                    content.OpenElement(56, "input");
                    content.AddAttribute(57, "class", "mycheckbox");
                    content.AddAttribute(58, "type", "checkbox");
                    content.AddAttribute(59, "id", category.Id);
                    content.AddAttribute(60, "checked", BindConverter.FormatValue(category.IsChecked, culture: null));
                    content.AddAttribute(61, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => category.IsChecked = value, category.IsChecked, culture: null));
                    content.SetUpdatesAttributeName("checked");
                    content.AddAttribute(62, "b-mh772xug87");
                    content.CloseElement();
                    content.AddMarkupContent(63, "\r\n                ");

                    content.OpenElement(64, "label");
                    content.AddAttribute(65, "class", "checkbox-label");
                    content.AddAttribute(66, "for", category.Id);
                    content.AddAttribute(67, "b-mh772xug87");
                    content.CloseElement();
                    content.AddMarkupContent(68, "\r\n                ");

                    content.OpenElement(69, "label");
                    content.AddAttribute(70, "class", "mycheckbox-label");
                    content.AddAttribute(71, "for", category.Id);
                    content.AddAttribute(72, "b-mh772xug87");
                    content.AddContent(73, category.Name);
                    content.CloseElement();

                    content.CloseElement();
                }
                content.CloseElement();

                // Renders only after a failed submit has set a message. The message sits just
                // above the Continue button.
                if (_addModalErrorMessage != null)
                {
                    content.OpenElement(74, "div");
                    content.AddAttribute(75, "style", "padding: 10px 20px; margin: 30px 15px 0 15px; border-radius: 15px; background-color: var(--error); color: var(--error-text);");
                    content.AddAttribute(76, "b-mh772xug87");
                    content.AddContent(77, _addModalErrorMessage);
                    content.CloseElement();
                }

                content.OpenElement(78, "button");
                content.AddAttribute(79, "class", "continue-publish");
                content.AddAttribute(80, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitAddModal));
                content.AddAttribute(81, "b-mh772xug87");
                content.AddContent(82, "Continue");
                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            // Assumes a MainLayoutWeb is cascaded from above, and hides its navigation while this
            // step is shown. OnInitialized runs once per instance, so CameFromSearchToAdd is
            // copied into the model only at creation.
            MainLayout.ShowNav = false;
            _recipePublishInfo.CameFromSearchToAdd = CameFromSearchToAdd;
        }
        /// <summary>
        /// Builds the parameter map for opening this component. The keys come from nameof, so they
        /// follow any rename of the two properties.
        /// </summary>
        public static Dictionary<string, object> GetParameters(EventCallback<bool> onBack, bool cameFromSearchToAdd = false)
        {
            return new Dictionary<string, object>
            {
                { nameof(OnBack), onBack },
                { nameof(CameFromSearchToAdd), cameFromSearchToAdd }
            };
        }

        /// <summary>
        /// Checks run in a fixed order: diet count, category count, name, then servings. Each
        /// failure sets its message and returns at once. With four diets ticked and a blank name,
        /// only the diet message appears; once the diets are cut to three, the name message shows
        /// on the next press.
        /// </summary>
        private async Task SubmitAddModal()
        {
            var selectedDiets = _recipePublishInfo.Diets
                .Where(item => item.IsChecked)
                .Select(i => i.DietType)
                .ToArray();

            // Three ticked diets pass and four fail. Ticking none is allowed.
            if (selectedDiets.Length > 3)
            {
                _addModalErrorMessage = "Only 3 diet types can be selected.";
                return;
            }

            // Counts ticked categories the same way as diets, with the same limit of three.
            var selectedCategories = _recipePublishInfo.Categories
                .Where(item => item.IsChecked)
                .Select(i => i.CategoryType)
                .ToArray();

            if (selectedCategories.Length > 3)
            {
                _addModalErrorMessage = "Only 3 food categorys can be selected.";
                return;
            }

            // A name made of only spaces counts as missing, just like null or empty.
            if (string.IsNullOrWhiteSpace(_recipePublishInfo.RecipeName))
            {
                _addModalErrorMessage = "A recipe name needs to be provided.";
                return;
            }

            // Both zero and negative counts are rejected here.
            if (_recipePublishInfo.RecipeServings <= 0)
            {
                _addModalErrorMessage = "Servings have to be greater than 0.";
                return;
            }

            // Waits on the cascaded authentication state and takes the username from the user's
            // claims through ToUser. Every press that passes validation creates a new serving code
            // id.
            var parameters = EditRecipe.GetParameters(
                username: (await AuthenticationState).User.Claims.ToUser().Username,
                id: Guid.NewGuid().ToString(),
                recipePublishInfo: _recipePublishInfo,
                onChange: EventCallback.Factory.Create<RecipeViewItem>(this, () => OnBack.InvokeAsync(true)));

            // Only reached when every check has passed; the model goes forward in its current
            // state.
            _pageStackService.PushPage<EditRecipe>(parameters);
        }

        /// <summary>
        /// The callback is optional; when OnBack has no delegate, only the page pop happens.
        /// </summary>
        private async Task Back()
        {
            if (OnBack.HasDelegate)
            {
                await OnBack.InvokeAsync(false);
            }

            // Runs after the callback has finished, so the owner handles false before this page
            // leaves the stack.
            _pageStackService.PopPage();
        }
    }
}
