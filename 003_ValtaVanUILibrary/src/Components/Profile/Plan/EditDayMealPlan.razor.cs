/*
 * Renders a day meal plan page by hand through RenderTreeBuilder and lets the user view it, edit
 * it or create a new one. InitializeAsync picks the mode. The page is read-only when the route
 * Username differs from the signed-in user, and it is a create ("publish") page when Id is the
 * string form of Guid.Empty; otherwise the user's own plan is loaded for editing. A create page
 * first runs a step-by-step modal tracked by _newPlanState: name, then choose copy or new, then
 * pick a template, then done. Edit handlers change _dayMealPlan's meal lists, set _isChanged and
 * refresh _nutrientLookup from the plan. SaveAsync then sends the plan to IValtaVanService, raises
 * OnChange and navigates. Child pages are pushed through IPageStackService with callbacks that
 * report their changes back here.
 */
using ValtaVan.Models.Logging;
using ValtaVan.UILibrary.Authentication;
using ValtaVan.UILibrary.Components.MainLayout;
using ValtaVan.UILibrary.Components.Profile.Food;
using ValtaVan.UILibrary.Components.Profile.Recipe;
using ValtaVan.UILibrary.Components.UI;
using ValtaVan.UILibrary.Components.UI.Dropdown;
using ValtaVan.UILibrary.Components.UI.Footer;
using ValtaVan.UILibrary.Components.UI.Header;
using ValtaVan.UILibrary.Extensions;
using ValtaVan.UILibrary.Models;
using ValtaVan.UILibrary.Services;
using ValtaVan.UILibrary.Services.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ValtaVan.UILibrary.Components.Profile.Plan
{
    /// <summary>
    /// Requires an authorized user; InitializeAsync also awaits the cascaded authentication state
    /// to build _authInfo from its claims.
    /// </summary>
    [Authorize]
    public class EditDayMealPlan : ComponentBase
    {
        /// <summary>
        /// Stays true until InitializeAsync finishes; while true outside publish mode the body is
        /// replaced by a Loading component, and the read-only download button is hidden.
        /// </summary>
        protected bool _loadingPage = true;
        /// <summary>
        /// Shown in AuthorRow: the plan's Author when the plan is favorited, otherwise _username.
        /// </summary>
        protected string _author = string.Empty;
        /// <summary>
        /// For a read-only page this comes from the looked-up profile user; otherwise it is the
        /// signed-in user's name.
        /// </summary>
        protected string _username = string.Empty;
        protected string _fullName = string.Empty;

        /// <summary>
        /// Signed-in user built from claims; its Username decides read-only mode and is passed to
        /// the nutrition footer.
        /// </summary>
        private ValtaVanUser _authInfo;

        /// <summary>
        /// Starts from the day selection service and is updated by the footer's callback; it is
        /// passed to MealBody and the meal totals so they follow the footer.
        /// </summary>
        private NutritionHeaderPositionType _headerPosition;

        /// <summary>
        /// Replaced during initialization, and again when a template is copied; every edit handler
        /// works on this instance's Meals.
        /// </summary>
        protected DayMealPlanViewItem _dayMealPlan = new DayMealPlanViewItem();

        /// <summary>
        /// Reassigned from _dayMealPlan.NutrientLookUp after each edit, so the footer is given the
        /// plan's current totals on the next render.
        /// </summary>
        protected IDictionary<ValtaVan.Models.FoodApi.NutrientType, double?> _nutrientLookup = new Dictionary<ValtaVan.Models.FoodApi.NutrientType, double?>();

        /// <summary>
        /// Loaded only in publish mode, ordered newest PublishDate first; used by the
        /// template-picking step.
        /// </summary>
        protected IReadOnlyList<DayMealPlanViewItem> _planTemplates = new List<DayMealPlanViewItem>();

        /// <summary>
        /// True when viewing another user's plan; every editing handler returns early while it is
        /// set.
        /// </summary>
        protected bool _isReadOnlyMode;
        /// <summary>
        /// Set by PickAddModalName when the name is blank and shown above the name input in step 0.
        /// </summary>
        protected string _addModalErrorMessage;
        /// <summary>
        /// Create-modal step: 0 name, 1 copy-or-new choice, 2 template list, 3 finished.
        /// PickAddModalName and the copy button move it forward; CancelAsync moves it back from 1
        /// or 2.
        /// </summary>
        protected int _newPlanState;
        /// <summary>
        /// While true, the add-modal wrapper is visible and the publish header and plan body are
        /// hidden with display:none.
        /// </summary>
        protected bool _showAddModal;
        /// <summary>
        /// Null until InitializeAsync sets it, so no header renders before then; true when
        /// creating, false when viewing or editing an existing plan.
        /// </summary>
        protected bool? _isPublishMode;
        /// <summary>
        /// Marks unsaved edits; it switches the edit header from back/menu controls to cancel/save
        /// controls.
        /// </summary>
        protected bool _isChanged;
        /// <summary>
        /// While a save or favorite call runs, a spinner replaces the Create, save or download
        /// button.
        /// </summary>
        protected bool _loadingSave;
        /// <summary>
        /// Target meal for SaveSearchToAdd. OnSaveNewMealToPlan reads it as a flag: non-null means
        /// a new meal is being added, null means an existing meal is being renamed.
        /// </summary>
        protected MealViewItem _selectedMeal;
        /// <summary>
        /// Set when no plan was found for Id; the body then shows a "deleted" message instead of
        /// meals.
        /// </summary>
        protected bool _showPlanDeletedMessage;


        /// <summary>
        /// Name a meal had before the rename modal opened; OnSaveNewMealToPlan compares it with the
        /// saved name. Null when adding a new meal.
        /// </summary>
        private string _originalMealTitle;

        /// <summary>
        /// Both modal references are captured during render, so they are null until the first
        /// render has completed.
        /// </summary>
        private AddMealModal _addMealModal;
        private DeleteModal _confirmDeleteModal;

        /// <summary>
        /// Layout whose ShowNav is turned on for read-only pages and off while editing.
        /// </summary>
        [CascadingParameter]
        public MainLayoutWeb WebLayout { get; set; }

        [CascadingParameter]
        private Task<AuthenticationState> AuthenticationState { get; set; }

        /// <summary>
        /// Owner of the plan shown; compared with the signed-in user's name to choose read-only
        /// mode.
        /// </summary>
        [Parameter]
        public string Username { get; set; }
        /// <summary>
        /// Plan id; the string form of Guid.Empty means a new plan is being created.
        /// </summary>
        [Parameter]
        public string Id { get; set; }
        [Parameter]
        public EventCallback OnClose { get; set; }
        [Parameter]
        public EventCallback<DayMealPlanViewItem> OnChange { get; set; }
        [Parameter]
        public EventCallback<string> OnDelete { get; set; }

        [Inject]
        private IValtaVanService _valtavanService { get; set; }
        [Inject]
        private IStateService _stateService { get; set; }
        [Inject]
        private IGlobalUsersService _globalUsersService { get; set; }
        [Inject]
        private IPageStackService _pageStackService { get; set; }
        [Inject]
        private IDaySelectionService _daySelectionService { get; set; }

        /// <summary>
        /// Builds the page in a fixed order: a header chosen by mode, then loading, deleted message
        /// or plan body, then the create-modal wrapper and both modals. The wrapper and modals are
        /// always emitted, even when hidden, so their component references stay captured.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // true gives the publish header, false the edit header, null (before initialization)
            // no header.
            if (_isPublishMode == true)
            {
                RenderPublishHeader(builder);
            }
            else if (_isPublishMode.HasValue)
            {
                RenderEditHeader(builder);
            }

            // In publish mode the loading view is skipped. The body path is taken instead, and
            // while the create modal is open the body is hidden by _showAddModal, so the modal can
            // appear while templates are still loading.
            if (_loadingPage && _isPublishMode != true)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "style", "margin-top: 3.5rem;");
                builder.OpenComponent<Loading>(2);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else if (_showPlanDeletedMessage)
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "style", "margin-top: 5rem;text-align: center; color: var(--main2-text);");
                builder.AddContent(5, "Oops! Looks like " + Username + " has deleted this plan.");
                builder.CloseElement();
            }
            else
            {
                RenderPlanBody(builder);
            }

            // Wrapper for the create steps; its back action calls CancelAsync, which steps back
            // through _newPlanState rather than always leaving.
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "style", _showAddModal ? "" : "display:none;");
            builder.OpenComponent<NavBackHeader>(8);
            builder.AddAttribute(9, "OnBack", EventCallback.Factory.Create(this, CancelAsync));
            builder.AddAttribute(10, "Title", "New Plan Template");
            builder.AddAttribute(11, "ChildContent", (RenderFragment)RenderAddModalContent);
            builder.CloseComponent();
            builder.CloseElement();

            // Saving from this modal goes to OnSaveNewMealToPlan, which uses _selectedMeal and
            // _originalMealTitle to tell an added meal from a rename.
            builder.OpenComponent<AddMealModal>(12);
            builder.AddAttribute(13, "OnSave", EventCallback.Factory.Create<string>(this, OnSaveNewMealToPlan));
            builder.AddComponentReferenceCapture(14, component => _addMealModal = (AddMealModal)component);
            builder.CloseComponent();

            builder.OpenComponent<DeleteModal>(15);
            // The string argument from the modal is ignored; DeletePlan deletes _dayMealPlan.Id.
            builder.AddAttribute(16, "OnClickDelete", EventCallback.Factory.Create<string>(this, DeletePlan));
            builder.AddComponentReferenceCapture(17, component => _confirmDeleteModal = (DeleteModal)component);
            builder.CloseComponent();
        }

        /// <summary>
        /// Header for creating a plan: a back button, the title and Create (which runs SaveAsync).
        /// The title's left padding shrinks while the spinner takes the Create button's place.
        /// </summary>
        private void RenderPublishHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "header");
            builder.AddAttribute(2, "style", _showAddModal ? "display: none" : "");

            builder.OpenElement(3, "button");
            builder.AddAttribute(4, "class", "header__back-button");
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsync));
            builder.AddMarkupContent(6, "<span class=\"fas fa-angle-left fa-lg\"></span>");
            builder.CloseElement();

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "header__title");
            builder.AddAttribute(9, "style", _loadingSave ? "padding-left: 18px;" : "padding-left: 60px;");
            builder.AddContent(10, "Plan Template");
            builder.CloseElement();

            if (_loadingSave)
            {
                builder.AddMarkupContent(11, "<div class=\"spinner-border header__spinner-publish\" role=\"status\"></div>");
            }
            else
            {
                builder.OpenElement(12, "button");
                builder.AddAttribute(13, "class", "header__publish");
                builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
                builder.AddContent(15, "Create");
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Header for existing plans. With no changes it shows back, "Plan Template" and one
        /// right-hand control (delete menu for the owner, download for read-only, a spacer for a
        /// deleted plan). With owner changes it shows "Save Changes" plus cancel and save.
        /// </summary>
        private void RenderEditHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "header");

            // The back button is dropped only when the owner has pending changes; cancel then
            // takes its place.
            if (!_isChanged || _isReadOnlyMode)
            {
                builder.OpenElement(2, "button");
                builder.AddAttribute(3, "class", "header__back-button");
                builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsync));
                builder.AddMarkupContent(5, "<span class=\"fas fa-angle-left fa-lg\"></span>");
                builder.CloseElement();
            }

            if (_isChanged)
            {
                builder.AddMarkupContent(6, "<div class=\"header__title\">Save Changes</div>");
            }
            else
            {
                builder.AddMarkupContent(7, "<div class=\"header__title\">Plan Template</div>");
            }

            if (_isChanged && !_isReadOnlyMode)
            {
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "header__changes");

                builder.OpenElement(10, "button");
                builder.AddAttribute(11, "class", "header__cancel");
                // In edit mode _newPlanState stays 0, so CancelAsync leaves the page through
                // NavBackwards and the pending edits are not saved.
                builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsync));
                builder.AddMarkupContent(13, "<span class=\"fas fa-xmark fa-lg\"></span>");
                builder.CloseElement();

                if (_loadingSave)
                {
                    builder.AddMarkupContent(14, "<div class=\"spinner-border header__spinner\" role=\"status\"></div>");
                }
                else
                {
                    builder.OpenElement(15, "button");
                    builder.AddAttribute(16, "class", "header__save");
                    builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
                    builder.AddMarkupContent(18, "<span class=\"fas fa-check fa-lg\"></span>");
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            // The delete menu appears only for the owner, with nothing pending, on a plan that was
            // found.
            if (!_isReadOnlyMode && !_isChanged && !_showPlanDeletedMessage)
            {
                builder.OpenComponent<DropdownMenu>(19);
                builder.AddAttribute(20, "DropdownStyle", "margin-right: 10px; margin-top: -5px; width: 150px;");
                builder.AddAttribute(21, "ButtonContent", (RenderFragment)(buttonBuilder =>
                {
                    buttonBuilder.AddMarkupContent(22, "<button class=\"header__ellipsis\"><span class=\"fas fa-ellipsis fa-lg\"></span></button>");
                }));
                builder.AddAttribute(23, "MenuItemsContent", (RenderFragment)(menuBuilder =>
                {
                    menuBuilder.OpenComponent<DropdownMenuItem>(24);
                    menuBuilder.AddAttribute(25, "Style", "color: var(--error); background-color: var(--primary);");
                    menuBuilder.AddAttribute(26, "OnClick", EventCallback.Factory.Create(this, OpenConfirmDeleteModalAsync));
                    menuBuilder.AddAttribute(27, "ChildContent", (RenderFragment)(itemBuilder =>
                    {
                        itemBuilder.AddMarkupContent(28, "Delete<span class=\"fas fa-trash-can fa-lg\"></span>");
                    }));
                    menuBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }
            else if (_isReadOnlyMode && !_isChanged && !_showPlanDeletedMessage)
            {
                if (_loadingSave)
                {
                    builder.AddMarkupContent(29, "<div class=\"spinner-border header__spinner-publish\" style=\"margin-right: 15px;\" role=\"status\"></div>");
                }
                else
                {
                    builder.OpenElement(30, "button");
                    builder.AddAttribute(31, "class", "header__download");
                    builder.AddAttribute(32, "style", _loadingPage ? "visibility: hidden;" : "");
                    builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SavePlanToProfile));
                    builder.AddMarkupContent(34, "<span class=\"fas fa-download fa-2x\"></span>");
                    builder.CloseElement();
                }
            }
            else if (!_isChanged)
            {
                builder.AddMarkupContent(35, "<div style=\"height: 30px; width: 43px;\"></div>");
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Body of the plan: author row, title with a rename button for the owner, the nutrition
        /// footer, one card per meal and the add-meal button.
        /// </summary>
        private void RenderPlanBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "padding-top: 25px; padding-bottom: 5rem; margin-top: 3.5rem; " + (_showAddModal ? "display: none;" : ""));

            builder.OpenComponent<AuthorRow>(2);
            builder.AddAttribute(3, "Author", _author);
            builder.AddAttribute(4, "EditedBy", _dayMealPlan.EditedBy);
            builder.CloseComponent();

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "plan-title");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "style", "font-weight: bold; font-size: var(--md-text);");
            builder.AddContent(9, _dayMealPlan.Name);
            builder.CloseElement();
            if (!_isReadOnlyMode)
            {
                builder.OpenElement(10, "button");
                builder.AddAttribute(11, "class", "plan-title__icon");
                builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenEditMealPlanNameModal));
                builder.AddMarkupContent(13, "<span class=\"fas fa-pen fa-lg\"></span>");
                builder.CloseElement();
            }
            builder.CloseElement();

            // The footer appears only when at least one meal has an ingredient or a recipe.
            var hasNutrients = _dayMealPlan != null && _dayMealPlan.Meals.Any(m => m.Ingredients.Count > 0 || m.Recipes.Count > 0);
            if (hasNutrients)
            {
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "nutrition-header");
                builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenPlanNutrientDetails));
                builder.OpenComponent<EditDayMealPlanFooter>(17);
                builder.AddAttribute(18, "NutrientLookUp", _nutrientLookup);
                builder.AddAttribute(19, "OnNutritionPositionChange", EventCallback.Factory.Create<NutritionHeaderPositionType>(this, OnNutritionPositionChange));
                builder.AddAttribute(20, "HeaderPosition", _headerPosition);
                builder.AddAttribute(21, "Username", _authInfo.Username);
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "id", "editMealPlanBody");
            builder.AddAttribute(24, "style", "overflow:auto;");

            // A null plan or null Meals counts as zero meals, so no meal container is emitted.
            if ((_dayMealPlan?.Meals?.Count ?? 0) > 0)
            {
                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "class", "body");

                foreach (var meal in _dayMealPlan.Meals)
                {
                    builder.OpenElement(27, "div");
                    builder.AddAttribute(28, "class", "body__meal shadow-sm");

                    builder.OpenElement(29, "div");
                    builder.AddAttribute(30, "class", "sticky-meal");
                    // A meal with no ingredients and no recipes has no body below its title, so
                    // the title block gets the rounded bottom corners itself.
                    builder.AddAttribute(31, "style", meal.Recipes.Count == 0 && meal.Ingredients.Count == 0
                        ? "border-bottom: unset; border-bottom-left-radius: 15px; border-bottom-right-radius: 15px;" : "");
                    builder.OpenComponent<MealTitle>(32);
                    builder.AddAttribute(33, "Meal", meal);
                    // The foreach variable is a new variable on each pass, so each lambda captures
                    // its own meal rather than the last one.
                    builder.AddAttribute(34, "OnAdd", EventCallback.Factory.Create(this, () => OpenSearchToAdd(meal)));
                    builder.AddAttribute(35, "IsReadOnly", _isReadOnlyMode);
                    builder.AddAttribute(36, "OnTitleClick", EventCallback.Factory.Create(this, () => OpenMealNutrientDetails(meal)));
                    builder.CloseComponent();
                    builder.CloseElement();

                    builder.OpenElement(37, "div");
                    builder.AddAttribute(38, "class", "body-of-meal");
                    // MealBody and the per-meal total render only for a non-empty meal.
                    if (meal.Ingredients.Count != 0 || meal.Recipes.Count != 0)
                    {
                        builder.OpenComponent<MealBody>(39);
                        builder.AddAttribute(40, "Meal", meal);
                        // The delete callbacks receive the item id from MealBody and add the meal
                        // captured here, so the right list is edited.
                        builder.AddAttribute(41, "OnDeleteIngredient", EventCallback.Factory.Create<string>(this, id => DeleteIngredientFromPlan(id, meal)));
                        builder.AddAttribute(42, "OnDeleteRecipe", EventCallback.Factory.Create<string>(this, id => DeleteRecipeFromPlan(id, meal)));
                        builder.AddAttribute(43, "OnClickOpenRecipe", EventCallback.Factory.Create<RecipeServingsAmountViewItem>(this, OpenRecipeDetails));
                        builder.AddAttribute(44, "OnClickOpenIngredient", EventCallback.Factory.Create<FoodViewItem>(this, OpenIngredientDetails));
                        builder.AddAttribute(45, "Position", _headerPosition);
                        builder.AddAttribute(46, "IsReadOnly", _isReadOnlyMode);
                        builder.CloseComponent();

                        builder.OpenElement(47, "div");
                        builder.AddAttribute(48, "class", "body__meal__total");
                        builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenMealNutrientDetails(meal)));
                        builder.OpenComponent<MultiNutrientTotal>(50);
                        builder.AddAttribute(51, "AddPadding", true);
                        builder.AddAttribute(52, "NutrientLookup", meal.NutrientLookUp);
                        builder.AddAttribute(53, "HeaderPosition", _headerPosition);
                        builder.CloseComponent();
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            // Only the owner can add meals; read-only pages get no add button.
            if (!_isReadOnlyMode)
            {
                builder.OpenElement(54, "div");
                builder.AddAttribute(55, "class", "addmeal-button");
                builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClickAddAsync));
                builder.AddMarkupContent(57, "<div><span class=\"fas fa-plus fa-lg\" style=\"margin-right:10px;\"></span>Add additional meal</div>");
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Content of the create modal, chosen by _newPlanState. Each step returns early, so only
        /// one step is emitted.
        /// </summary>
        private void RenderAddModalContent(RenderTreeBuilder builder)
        {
            // Step 0: the input writes straight into _dayMealPlan.Name, and Continue checks it in
            // PickAddModalName.
            if (_newPlanState == 0)
            {
                if (_addModalErrorMessage != null)
                {
                    builder.OpenElement(0, "div");
                    builder.AddAttribute(1, "style", "padding: 10px 20px; margin: calc(15px + 3.5rem) 10px 0 10px; border-radius: 20px; background-color: var(--error); color: var(--error-text);");
                    builder.AddContent(2, _addModalErrorMessage);
                    builder.CloseElement();
                }

                builder.AddMarkupContent(3, "<div style=\"font-size:var(--sm-text); color:grey; padding:10px;\">* Indicates required</div>");

                builder.OpenComponent<TextInput>(4);
                builder.AddAttribute(5, "Label", "Name *");
                builder.AddAttribute(6, "Placeholder", "e.g. MWF");
                builder.AddAttribute(7, "Value", _dayMealPlan.Name);
                builder.AddAttribute(8, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _dayMealPlan.Name = value));
                builder.CloseComponent();

                builder.OpenElement(9, "button");
                builder.AddAttribute(10, "class", "continue-publish");
                builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PickAddModalName));
                builder.AddContent(12, "Continue");
                builder.CloseElement();
                return;
            }

            // Step 1: "Copy" moves to step 2; "Create New" calls SubmitAddModal, which jumps to
            // step 3 and keeps the empty three-meal plan.
            if (_newPlanState == 1)
            {
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "style", "margin-top: 4rem;");

                builder.OpenElement(15, "button");
                builder.AddAttribute(16, "class", "copy-button");
                builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _newPlanState++));
                builder.AddContent(18, "Copy Existing Template");
                builder.CloseElement();

                builder.OpenElement(19, "button");
                builder.AddAttribute(20, "class", "copy-button");
                builder.AddAttribute(21, "style", "background-color: var(--secondary);");
                builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitAddModal));
                builder.AddContent(23, "Create New Template");
                builder.CloseElement();

                builder.CloseElement();
                return;
            }

            // Step 2: the template list, or a message when no templates were loaded.
            if (_planTemplates.Count == 0)
            {
                builder.AddMarkupContent(24, "<div class=\"select-plan__title\">You have no plan templates</div>");
                return;
            }

            builder.AddMarkupContent(25, "<div class=\"select-plan__title\">Select plan template to copy</div>");
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "select-plan__container");
            // Favorited templates are left out of the copy list.
            foreach (var plan in _planTemplates.Where(p => !p.IsFavorited))
            {
                builder.OpenComponent<UIPlanOverviewItem>(28);
                builder.AddAttribute(29, "Title", plan.Name);
                // Nutrient values that come back null are shown as 0 through GetValueOrDefault.
                builder.AddAttribute(30, "Calories", plan.NutrientLookUp.GetValue(ValtaVan.Models.FoodApi.NutrientType.Calories, null).GetValueOrDefault());
                builder.AddAttribute(31, "Protein", plan.NutrientLookUp.GetValue(ValtaVan.Models.FoodApi.NutrientType.Protein, null).GetValueOrDefault());
                builder.AddAttribute(32, "Carbs", plan.NutrientLookUp.GetValue(ValtaVan.Models.FoodApi.NutrientType.Carbs, null).GetValueOrDefault());
                builder.AddAttribute(33, "Fat", plan.NutrientLookUp.GetValue(ValtaVan.Models.FoodApi.NutrientType.Fat, null).GetValueOrDefault());
                builder.AddAttribute(34, "OnClickEdit", EventCallback.Factory.Create(this, () => CopyExistingPlan(plan)));
                builder.AddAttribute(35, "Style", "margin:10px 15px; width: calc(100% - 30px);");
                builder.CloseComponent();
            }
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            await InitializeAsync();
        }

        /// <summary>
        /// Order matters: _authInfo must be known before read-only mode, and both modes before the
        /// right loader runs; a null result is then turned into a placeholder plan.
        /// </summary>
        protected async Task InitializeAsync()
        {
            _headerPosition = _daySelectionService.PlanHeaderPosition;
            _authInfo = (await AuthenticationState).User.Claims.ToUser();

            // Plain string inequality is ordinal and case-sensitive, so "Ann" and "ann" count as
            // different users and the page opens read-only.
            _isReadOnlyMode = Username != _authInfo.Username;
            WebLayout.ShowNav = _isReadOnlyMode;

            // Only an Id equal to the string form of Guid.Empty selects publish mode; any other Id
            // loads an existing plan.
            _isPublishMode = Id == Guid.Empty.ToString();

            if (_isReadOnlyMode)
            {
                _stateService.ProfilePlanIsCached(Id);
            }
            

            if (_isReadOnlyMode)
            {
                await InitializeReadOnly();
            }
            else
            {
                await InitializePrivate();
            }

            // Only a failed load leaves _dayMealPlan null; publish mode always sets a new plan.
            // The placeholder keeps rendering from dereferencing null and triggers the deleted
            // message.
            if (_dayMealPlan == null)
            {
                _dayMealPlan = new DayMealPlanViewItem
                {
                    Meals = new MealViewItem[]
                        {
                            new MealViewItem{ Name = "Breakfast"},
                            new MealViewItem{ Name = "Lunch"},
                            new MealViewItem{ Name = "Dinner"},
                        },
                };
                _dayMealPlan.Id = Id;
                _showPlanDeletedMessage = true;
            }

            _loadingPage = false;
        }


        /// <summary>
        /// Builds the parameter map for opening this component through a page stack; keys come from
        /// nameof, so they stay in step with the property names.
        /// </summary>
        public static Dictionary<string, object> GetParameters(string username, string id, EventCallback onClose, 
            EventCallback<DayMealPlanViewItem> onChange, EventCallback<string> onDelete)
        {
            return new Dictionary<string, object> { { nameof(Username), username }, { nameof(Id), id }, { nameof(OnClose), onClose },
                { nameof(OnChange), onChange }, {nameof(OnDelete), onDelete} };
        }

        /// <summary>
        /// Loads another user's plan through the state service; when it is missing, the profile
        /// lookup and author setup are skipped.
        /// </summary>
        protected async Task InitializeReadOnly()
        {
            _dayMealPlan = await _stateService.GetProfilePlanAsync(Username, Id);
            if (_dayMealPlan == null)
            {
                return;
            }
            var profileUser = await _globalUsersService.GetUserAsync(Username);
            _username = profileUser.Username;
            _fullName = profileUser.FullName;
            _nutrientLookup = _dayMealPlan.NutrientLookUp;

            await SetUpAuthorPane();
        }

        /// <summary>
        /// For the signed-in user's own page: publish mode opens the create modal on a fresh
        /// Breakfast/Lunch/Dinner plan and loads templates; otherwise the plan is fetched by Id.
        /// </summary>
        protected async Task InitializePrivate()
        {
            _username = _authInfo.Username;
            _fullName = _authInfo.FullName;

            if (_isPublishMode == true)
            {
                _showAddModal = true;
                _dayMealPlan = new DayMealPlanViewItem
                {
                    Meals = new MealViewItem[]
                        {
                            new MealViewItem{ Name = "Breakfast"},
                            new MealViewItem{ Name = "Lunch"},
                            new MealViewItem{ Name = "Dinner"},
                        }
                };
                // Same rule as SetUpAuthorPane, applied to the new plan.
                _author = _dayMealPlan.IsFavorited ? _dayMealPlan.Author : _username;
                var plans = await _valtavanService.GetDetailedPlans();
                _planTemplates = plans.OrderByDescending(p => p.PublishDate).ToArray();
            }
            else
            {
                _dayMealPlan = await _valtavanService.GetDayMealPlanAsync(Id);
                if (_dayMealPlan == null)
                {
                    return;
                }

                _nutrientLookup = _dayMealPlan.NutrientLookUp;
                await SetUpAuthorPane();
            }
        }

        /// <summary>
        /// Contains no await, so it completes synchronously.
        /// </summary>
        protected async Task SetUpAuthorPane()
        {
            _author = _dayMealPlan.IsFavorited ? _dayMealPlan.Author : _username;
        }

    

        private void OnNutritionPositionChange(NutritionHeaderPositionType position)
        {
            _headerPosition = position;
        }

        /// <summary>
        /// Moves from step 0 to step 1 only when the name is not null, empty or whitespace.
        /// </summary>
        protected void PickAddModalName()
        {
            if (string.IsNullOrWhiteSpace(_dayMealPlan.Name))
            {
                _addModalErrorMessage = "A meal plan name needs to be provided.";
                return;
            }

            _newPlanState++;
        }

        /// <summary>
        /// Skips the template list: step 3 closes the modal, and SaveAsync later saves the fresh
        /// plan.
        /// </summary>
        protected void SubmitAddModal()
        {
            _newPlanState = 3;
            _showAddModal = false;
        }

        /// <summary>
        /// Puts the chosen template in place but keeps the name typed in step 0 and gives it a new
        /// Guid Id. Templates shown here are not favorited, so SaveAsync takes the
        /// CreateDayMealPlan branch.
        /// </summary>
        protected void CopyExistingPlan(DayMealPlanViewItem plan)
        {
            var name = _dayMealPlan.Name;

            _dayMealPlan = plan;
            _dayMealPlan.Name = name;
            _dayMealPlan.Id = Guid.NewGuid().ToString();

            _nutrientLookup = _dayMealPlan.NutrientLookUp;

            _newPlanState = 3;
            _showAddModal = false;
        }

        /// <summary>
        /// Deletes by _dayMealPlan.Id, tells the parent using the Id parameter, then runs OnClose
        /// and pops this page.
        /// </summary>
        protected async Task DeletePlan()
        {
            await _valtavanService.DeleteDayMealPlan(_dayMealPlan.Id);

            if (OnDelete.HasDelegate)
            {
                await OnDelete.InvokeAsync(Id);
            }

            await NavBackwards();
        }

        protected Task OpenConfirmDeleteModalAsync()
        {
            return _confirmDeleteModal.OpenAsync(_dayMealPlan.Id);
        }

        /// <summary>
        /// Favorites the viewed plan for the profile owner name in _username, then switches to the
        /// Profile tab; the spinner flag is set around the call.
        /// </summary>
        protected async Task SavePlanToProfile()
        {
            _loadingSave = true;
            await _valtavanService.FavoriteDayMealPlanAsync(Id, _username);
            var parameters = ProfilePage.GetParameters(_authInfo.Username, false, true, false);
            _pageStackService.NavigateToPageOnSpecifiedTab<ProfilePage>(TabType.Profile, parameters);
            _loadingSave = false;
        }

        /// <summary>
        /// Records the meal in _selectedMeal so whichever SaveSearchToAdd overload the search page
        /// calls knows where to add the item.
        /// </summary>
        protected void OpenSearchToAdd(MealViewItem meal)
        {
            if (_isReadOnlyMode)
            {
                return;
            }

            _selectedMeal = meal;
            var parameters = UI.AddIngredientOrRecipe.GetParameters(true, null, EventCallback.Factory.Create<FoodViewItem>(this, SaveSearchToAdd),
                EventCallback.Factory.Create<RecipeServingsAmountViewItem>(this, SaveSearchToAdd), false);
            _pageStackService.PushPage<UI.AddIngredientOrRecipe>(parameters);
        }

    

        /// <summary>
        /// Adds a food to _selectedMeal, merging duplicates. Every existing entry with the same Id
        /// is removed, and its UnitAmount is added only when UnitName matches. Example: existing
        /// 100 g plus new 50 g of the same food leaves one 150 g entry; existing 1 cup plus new 50
        /// g leaves only the 50 g entry.
        /// </summary>
        protected void SaveSearchToAdd(FoodViewItem newFood)
        {
            if (_isReadOnlyMode)
            {
                return;
            }

            var food = new FoodViewItem(newFood);
            //checking if food is already in meal
            var foods = _selectedMeal.Ingredients.ToList();
            var foodUnits = new List<FoodViewItem>();
            foreach (var oldFood in foods)
            {
                if (oldFood.Id == food.Id)
                {
                    if (oldFood.UnitName == food.UnitName)
                        food.UnitAmount += oldFood.UnitAmount;
                    foodUnits.Add(oldFood);
                }
            }

            foreach (var unit in foodUnits)
            {
                foods.Remove(unit);
            }
            foods.Add(food);
            // The meal's list is replaced rather than changed in place; the plan's nutrient lookup
            // is then read again.
            _selectedMeal.Ingredients = foods;

            _nutrientLookup = _dayMealPlan.NutrientLookUp;
            _isChanged = true;
        }

        /// <summary>
        /// Adds a recipe to _selectedMeal; servings of every entry with the same Id are added
        /// whatever their unit, e.g. 2 existing + 1 new gives one entry with 3 servings.
        /// </summary>
        protected void SaveSearchToAdd(RecipeServingsAmountViewItem newRecipe)
        {
            if (_isReadOnlyMode)
            {
                return;
            }

            var recipe = new RecipeServingsAmountViewItem(newRecipe);
            //checking if recipe is already in meal
            var recipes = _selectedMeal.Recipes.ToList();
            var recipeUnits = new List<RecipeServingsAmountViewItem>();
            foreach (var oldRecipe in recipes)
            {
                if (oldRecipe.Id == recipe.Id)
                {
                    recipe.Servings += oldRecipe.Servings;
                    recipeUnits.Add(oldRecipe);
                }
            }
            foreach (var unit in recipeUnits)
            {
                recipes.Remove(unit);
            }
            recipes.Add(recipe);
            _selectedMeal.Recipes = recipes;

            _nutrientLookup = _dayMealPlan.NutrientLookUp;
            _isChanged = true;
        }

        /// <summary>
        /// Removes the ingredient whose UiId matches; First throws InvalidOperationException if
        /// none does.
        /// </summary>
        protected void DeleteIngredientFromPlan(string id, MealViewItem meal)
        {
            if (_isReadOnlyMode)
            {
                return;
            }

            var foods = meal.Ingredients.ToList();
            var cachedIngredient = foods.First(i => i.UiId == id);
            foods.Remove(cachedIngredient);
            meal.Ingredients = foods;
            _nutrientLookup = _dayMealPlan.NutrientLookUp;
            _isChanged = true;
        }

        /// <summary>
        /// Removes the first recipe whose inner Recipe.Id matches; First throws when no entry
        /// matches.
        /// </summary>
        protected void DeleteRecipeFromPlan(string id, MealViewItem meal)
        {
            if (_isReadOnlyMode)
            {
                return;
            }

            var recipes = meal.Recipes.ToList();
            var cachedRecipe = recipes.First(i => i.Recipe.Id == id);
            recipes.Remove(cachedRecipe);
            meal.Recipes = recipes;
            _nutrientLookup = _dayMealPlan.NutrientLookUp;
            _isChanged = true;
        }

        /// <summary>
        /// Opens the rename page for the plan; the callback marks the plan changed only when the
        /// returned name differs. This method has no read-only check; the pencil button renders
        /// only for the owner.
        /// </summary>
        protected void OpenEditMealPlanNameModal()
        {
            var parameters = EditName.GetParameters(EventCallback.Factory.Create<string>(this, newName =>
            {
                if (_dayMealPlan.Name != newName)
                {
                    _dayMealPlan.Name = newName;
                    _isChanged = true;
                }
            }), _dayMealPlan.Name);
            _pageStackService.PushPage<EditName>(parameters);
        }

        /// <summary>
        /// Clearing _selectedMeal makes OnSaveNewMealToPlan treat the modal's save as a rename,
        /// compared against _originalMealTitle.
        /// </summary>
        protected async Task OpenEditMealNameModal(MealViewItem meal)
        {
            if (_isReadOnlyMode)
            {
                return;
            }

            _selectedMeal = null;
            _originalMealTitle = meal.Name;
            await _addMealModal.OpenAsync(meal);

        }

        /// <summary>
        /// Removes the meal whose Id matches; First throws when none matches.
        /// </summary>
        protected async Task DeleteMealFromPlan(MealViewItem meal)
        {
            if (_isReadOnlyMode)
            {
                return;
            }

            var meals = _dayMealPlan.Meals.ToList();
            var cachedMeal = meals.First(m => m.Id == meal.Id);
            meals.Remove(cachedMeal);
            _dayMealPlan.Meals = meals;
            _nutrientLookup = _dayMealPlan.NutrientLookUp;
            _isChanged = true;
        }

        /// <summary>
        /// The popup reports back through ChangeRecipe with whether the recipe was edited.
        /// </summary>
        protected void OpenRecipeDetails(RecipeServingsAmountViewItem recipe)
        {
            var parameters = PlanRecipePopup.GetParameters(EventCallback.Factory.Create<bool>(this, ChangeRecipe), recipe, 
                _isReadOnlyMode, _username);
            _pageStackService.PushPage<PlanRecipePopup>(parameters);
        }

        /// <summary>
        /// Restores ShowNav to the value InitializeAsync chose, then records changes only for the
        /// owner.
        /// </summary>
        protected void ChangeRecipe(bool isChanged)
        {
            WebLayout.ShowNav = _isReadOnlyMode ? true : false;

            if (!isChanged || _isReadOnlyMode)
            {
                return;
            }

            _isChanged = true;
            _nutrientLookup = _dayMealPlan.NutrientLookUp;
        }

        /// <summary>
        /// The popup reports back through ChangeIngredient with whether the ingredient was edited.
        /// </summary>
        protected void OpenIngredientDetails(FoodViewItem ingredient)
        {
            var parameters = PlanIngredientPopup.GetParameters(EventCallback.Factory.Create<bool>(this, ChangeIngredient), 
                ingredient, _isReadOnlyMode);
            _pageStackService.PushPage<PlanIngredientPopup>(parameters);
        }

        protected void ChangeIngredient(bool ingredientHasChanged)
        {
            WebLayout.ShowNav = _isReadOnlyMode ? true : false;

            if (!ingredientHasChanged || _isReadOnlyMode)
            {
                return;
            }

            _isChanged = true;
            _nutrientLookup = _dayMealPlan.NutrientLookUp;
        }

        /// <summary>
        /// Moves a meal one place up, wrapping: with 3 meals, the first (index 0) goes to index 2.
        /// </summary>
        protected async Task MoveUp(MealViewItem meal)
        {
            if (_isReadOnlyMode)
            {
                return;
            }

            var originalIndex = _dayMealPlan.Meals.ToList().IndexOf(meal);
            int newMealIndex = originalIndex == 0 ? _dayMealPlan.Meals.Count - 1 : originalIndex - 1;
            _dayMealPlan.Meals = ReorderList(newMealIndex, meal);
            _isChanged = true;
        }

        protected void OpenPlanNutrientDetails()
        {
            var parameters = UI.NutritionLabelPopup.GetParameters(_authInfo.Username, _dayMealPlan, _dayMealPlan.Name, 
                null, _isReadOnlyMode);
            _pageStackService.PushPage<UI.NutritionLabelPopup>(parameters);
        }

        protected void OpenMealNutrientDetails(MealViewItem meal)
        {
            var parameters = UI.NutritionLabelPopup.GetParameters(null, meal, meal.Name, null, _isReadOnlyMode);
            _pageStackService.PushPage<UI.NutritionLabelPopup>(parameters);
        }

        /// <summary>
        /// A fresh meal in _selectedMeal and a null original title tell OnSaveNewMealToPlan to
        /// append a meal.
        /// </summary>
        protected async Task OnClickAddAsync()
        {
            _selectedMeal = new MealViewItem();
            _originalMealTitle = null;
            await _addMealModal.OpenAsync(_selectedMeal);
        }

        /// <summary>
        /// When adding, a new meal is appended using _selectedMeal.Name, not newName. When renaming
        /// (_selectedMeal null), it only flags a change if the name differs from _originalMealTitle
        /// and does not assign the name itself.
        /// </summary>
        protected async Task OnSaveNewMealToPlan(string newName)
        {
            if (_selectedMeal != null)
            {
                var meals = _dayMealPlan.Meals.ToList();
                var meal = new MealViewItem
                {
                    Name = _selectedMeal.Name,
                };
                meals.Add(meal);
                _dayMealPlan.Meals = meals;
                _isChanged = true;
            }
            if (_originalMealTitle != null && _originalMealTitle != newName)
            {
                _isChanged = true;
            }

            
        }

        /// <summary>
        /// Moves a meal one place down, wrapping: with 3 meals, the last (index 2) goes to index 0.
        /// </summary>
        protected async Task MoveDown(MealViewItem meal)
        {
            if (_isReadOnlyMode)
            {
                return;
            }

            var originalIndex = _dayMealPlan.Meals.ToList().IndexOf(meal);
            var newMealIndex = originalIndex == _dayMealPlan.Meals.Count - 1 ? 0 : originalIndex + 1;
            _dayMealPlan.Meals = ReorderList(newMealIndex, meal);
            _isChanged = true;
        }

        /// <summary>
        /// Builds a list of the same length with meal at newMealIndex and the other meals in their
        /// original order. mealsPos skips the moved meal by Id, so meal Ids must be distinct. Trace
        /// [A,B,C], moving C to 1: A, C, B. Moving A to 2: B, C, A.
        /// </summary>
        protected IReadOnlyList<MealViewItem> ReorderList(int newMealIndex, MealViewItem meal)
        {
            var meals = new List<MealViewItem>();


            int mealsPos = 0;

            for (int i = 0; i < _dayMealPlan.Meals.Count; i++)
            {
                if (i == newMealIndex)
                {
                    meals.Add(meal);
                }
                else
                {

                    if (_dayMealPlan.Meals[mealsPos].Id == meal.Id)
                    {
                        mealsPos++;
                    }

                    meals.Add(_dayMealPlan.Meals[mealsPos]);
                    mealsPos++;
                }
            }

            return meals.ToArray();
        }

        /// <summary>
        /// Publish mode stamps PublishDate in UTC first. A favorited plan is updated, any other
        /// plan goes to CreateDayMealPlan. OnChange runs before navigation: new plans open the
        /// Profile tab, edits pop back.
        /// </summary>
        protected async Task SaveAsync()
        {
            _loadingSave = true;
            if (_isPublishMode == true)
            {
                _dayMealPlan.PublishDate = DateTime.UtcNow;
            }

            if (_dayMealPlan.IsFavorited)
            {
                await _valtavanService.UpdateFavoritedDayMealPlanAsync(_dayMealPlan);
            }
            else
            {
                await _valtavanService.CreateDayMealPlan(_dayMealPlan);
            }

            if (OnChange.HasDelegate)
            {
                await OnChange.InvokeAsync(_dayMealPlan);
            }

            if (_isPublishMode == true)
            {
                var parameters = ProfilePage.GetParameters(Username, false, false, true);
                _pageStackService.NavigateToPageOnSpecifiedTab<ProfilePage>(TabType.Profile, parameters);
            }
            else
            {
                await NavBackwards();
            }

            _loadingSave = false;
        }

        /// <summary>
        /// OnClose runs before PopPage, so the parent hears about the close while this page is
        /// still on the stack.
        /// </summary>
        protected async Task NavBackwards()
        {
            if (OnClose.HasDelegate)
            {
                await OnClose.InvokeAsync();
            }

            _pageStackService.PopPage();
        }

        /// <summary>
        /// At step 0 (edit mode or the name step) or step 3 this leaves the page; at steps 1 and 2
        /// it only goes back one step, e.g. from the template list to the copy-or-new choice.
        /// </summary>
        protected async Task CancelAsync()
        {
            if (_newPlanState > 2 || _newPlanState == 0)
            {
                await NavBackwards();
            }
            else
            {
                _newPlanState--;
            }
        }
    }
}
