/*
 * Shows one recipe in one of three modes: creating a new recipe, editing one the signed-in user
 * owns, or viewing another user's recipe read-only. The mode is chosen by comparing the Username
 * parameter with the signed-in username, and by whether RecipePublishInfo is supplied.
 * InitializeAsync loads or builds _recipe, then checks whether its image URL answers before
 * turning off the loading view. Editing actions push sub-pages through the page stack service and
 * pass callbacks back into this class; those callbacks change _recipe, set _isChanged and refresh
 * _nutrientLookup. Save, delete and copy-to-profile go through IValtaVanService and then leave the
 * page through the page stack.
 */
using ValtaVan.Models.Extensions;
using ValtaVan.Models.FoodApi;
using ValtaVan.Models.Logging;
using ValtaVan.UILibrary.Authentication;
using ValtaVan.UILibrary.Components.MainLayout;
using ValtaVan.UILibrary.Components.Profile.Food;
using ValtaVan.UILibrary.Components.UI;
using ValtaVan.UILibrary.Components.UI.Dropdown;
using ValtaVan.UILibrary.Extensions;
using ValtaVan.UILibrary.Models;
using ValtaVan.UILibrary.Services;
using ValtaVan.UILibrary.Services.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace ValtaVan.UILibrary.Components.Profile.Recipe
{
    /// <summary>
    /// The recipe view needs an authenticated user, because InitializeAsync reads the username and
    /// full name from the claims of the cascaded authentication state.
    /// </summary>
    [Authorize]
    public class EditRecipe : ComponentBase
    {
        /// <summary>
        /// This scope attribute is added to every element so the component's scoped styles match.
        /// The same value is also written directly inside the literal markup strings below, so a
        /// change must be made in both places.
        /// </summary>
        private const string CssScope = "b-n2e4oyexow";

        /// <summary>
        /// The cascaded layout whose ShowNav flag is set here: visible when the page is read-only,
        /// hidden while editing. Popup close callbacks set it back.
        /// </summary>
        [CascadingParameter]
        public MainLayoutWeb WebLayout { get; set; }

        /// <summary>
        /// Awaited once in InitializeAsync. It must be cascaded from an authorization provider,
        /// because awaiting a null task throws.
        /// </summary>
        [CascadingParameter]
        private Task<AuthenticationState> AuthenticationState { get; set; }

        /// <summary>
        /// Owner of the recipe being shown. A value that differs from the signed-in username puts
        /// the page in read-only mode. It also appears in the deleted-recipe message and is the
        /// account the read-only path loads from.
        /// </summary>
        [Parameter]
        public string Username { get; set; }

        /// <summary>
        /// Recipe id used to load the recipe. It is also what the copy-to-profile call receives,
        /// and it is passed to OnDelete after a deletion.
        /// </summary>
        [Parameter]
        public string Id { get; set; }

        /// <summary>
        /// Raised by NavBackwards before the page is popped, so every exit path (cancel, delete,
        /// save of an existing recipe) notifies the parent.
        /// </summary>
        [Parameter]
        public EventCallback OnClose { get; set; }

        /// <summary>
        /// Receives the edited or newly created recipe after it has been saved.
        /// </summary>
        [Parameter]
        public EventCallback<RecipeViewItem> OnChange { get; set; }

        /// <summary>
        /// Receives Id once the recipe has been deleted, with or without removing it from plans
        /// first.
        /// </summary>
        [Parameter]
        public EventCallback<string> OnDelete { get; set; }

        /// <summary>
        /// When non-null, the component is in create mode. The recipe is built from this info, the
        /// header shows a Create button, and SaveAsync creates the recipe instead of updating it.
        /// </summary>
        [Parameter]
        public RecipePublishInfo RecipePublishInfo { get; set; }

        [Inject]
        protected IValtaVanService _valtavanService { get; set; }

        [Inject]
        protected IStateService _stateService { get; set; }

        [Inject]
        private IGlobalUsersService _globalUsersService { get; set; }

        [Inject]
        private IPageStackService _pageStackService { get; set; }

        [Inject]
        private HttpClient _httpClient { get; set; }

        [Inject]
        private IJSRuntime _jsRuntime { get; set; }

        [Inject]
        private IDaySelectionService _daySelectionService { get; set; }

        /// <summary>
        /// Position of the nutrition header. It starts from the day selection service, is updated
        /// by the footer's callback, and is passed to both the footer and the ingredient body.
        /// </summary>
        private NutritionHeaderPositionType _headerPosition;

        /// <summary>
        /// Number shown in front of "/2000" under the instructions textarea. It is updated on every
        /// input event, not only when the text is committed.
        /// </summary>
        protected int _instructionsCharCount;

        /// <summary>
        /// True while the instructions textarea is open. It is set by the Add Instructions row or
        /// the pen button, and cleared by the confirm and cancel buttons.
        /// </summary>
        protected bool _isEditInstructionsMode;

        /// <summary>
        /// Image shown above the nutrition header. Null hides the picture and shows the Add Image
        /// row instead.
        /// </summary>
        protected string _recipePic;

        /// <summary>
        /// Stays true until InitializeAsync finishes. While true, the body shows the Loading
        /// component and the download button is hidden.
        /// </summary>
        protected bool _loadingPage = true;

        protected bool _isReadOnlyMode;

        /// <summary>
        /// Set by any edit to name, servings, ingredients or instructions. Together with a non-null
        /// _imageInfo, it switches the header from back button and menu to "Save Changes" with
        /// cancel and save buttons.
        /// </summary>
        protected bool _isChanged;

        /// <summary>
        /// Image chosen in the picture selector but not yet uploaded. Non-null counts as a pending
        /// change, and SaveAsync uploads it after the recipe is saved.
        /// </summary>
        protected ImageInfo _imageInfo;

        /// <summary>
        /// While true, the Create, save and download buttons are replaced by a spinner.
        /// </summary>
        protected bool _loadingSave;

        private ValtaVanUser _authInfo;

        /// <summary>
        /// Set when loading returns no recipe. The body then shows the "deleted this recipe"
        /// message, and the delete menu and download button are not rendered.
        /// </summary>
        protected bool _showRecipeDeletedMessage;

        /// <summary>
        /// This reference and the two below are captured from the modals rendered at the end of
        /// BuildRenderTree. They are null until the first render completes.
        /// </summary>
        private ListConfirmationModel _deleteRecipeFromPlansConfirmation;

        private DeleteModal _confirmDeleteModal;

        private ConfirmationModal _cancelNotification;

        /// <summary>
        /// Text held by the textarea. It is kept apart from _recipe.Instructions and copied into it
        /// only by InstructionsChanged, so cancelling can discard it.
        /// </summary>
        protected string _instructionsText = string.Empty;

        protected string _author = string.Empty;

        protected string _username = string.Empty;

        protected string _fullName = string.Empty;

        /// <summary>
        /// Copy of the recipe's nutrient lookup that is passed to the footer. It is reassigned
        /// after every ingredient or servings change so the footer receives the recalculated
        /// values.
        /// </summary>
        protected IDictionary<NutrientType, double?> _nutrientLookup = new Dictionary<NutrientType, double?>();

        /// <summary>
        /// Starts as an empty recipe because every render, including the first one before loading
        /// completes, reads _recipe.Name for the plans confirmation modal.
        /// </summary>
        protected RecipeViewItem _recipe = new RecipeViewItem();

        /// <summary>
        /// Builds the header, then the body, then the three modals. The header has a create-mode
        /// form and an existing-recipe form. The body shows loading, the deleted message, or the
        /// recipe. The sequence numbers are fixed per source position and must stay unique and
        /// unchanged, because Blazor diffs renders by them.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (RecipePublishInfo != null)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "header");
                builder.AddAttribute(2, CssScope);
                builder.OpenElement(3, "button");
                builder.AddAttribute(4, "class", "header__back-button");
                // In create mode, going back first asks for confirmation, since leaving discards
                // the unsaved new recipe.
                builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCancelNotification));
                builder.AddAttribute(6, CssScope);
                builder.AddMarkupContent(7, "<span class=\"fas fa-angle-left fa-lg\" b-n2e4oyexow></span>");
                builder.CloseElement();
                builder.AddMarkupContent(8, "\r\n        ");
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "header__title");
                builder.AddAttribute(11, "style", _loadingSave ? "padding-left: 18px;" : "padding-left: 60px;");
                builder.AddAttribute(12, CssScope);
                builder.AddContent(13, "Recipe");
                builder.CloseElement();

                if (_loadingSave)
                {
                    builder.AddMarkupContent(14, "<div class=\"spinner-border header__spinner-publish\" role=\"status\" b-n2e4oyexow></div>");
                }
                else
                {
                    builder.OpenElement(15, "button");
                    builder.AddAttribute(16, "class", "header__publish");
                    builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
                    builder.AddAttribute(18, CssScope);
                    builder.AddContent(19, "Create");
                    builder.CloseElement();
                }

                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "header");
                builder.AddAttribute(22, CssScope);

                // The plain back button appears when nothing is pending, or always for a read-only
                // viewer. With pending edits, the cancel button in the changes group takes its
                // place.
                if ((!_isChanged && _imageInfo == null) || _isReadOnlyMode)
                {
                    builder.OpenElement(23, "button");
                    builder.AddAttribute(24, "class", "header__back-button");
                    builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavBackwards));
                    builder.AddAttribute(26, CssScope);
                    builder.AddMarkupContent(27, "<span class=\"fas fa-angle-left fa-lg\" b-n2e4oyexow></span>");
                    builder.CloseElement();
                }

                if (_isChanged || _imageInfo != null)
                {
                    builder.AddMarkupContent(28, "<div class=\"header__title\" b-n2e4oyexow>Save Changes</div>");
                }
                else
                {
                    builder.AddMarkupContent(29, "<div class=\"header__title\" b-n2e4oyexow>Recipe</div>");
                }

                // The cancel and save pair appears only for the owner with pending edits. Cancel
                // leaves without saving, just like the back button.
                if ((_isChanged || _imageInfo != null) && !_isReadOnlyMode)
                {
                    builder.OpenElement(30, "div");
                    builder.AddAttribute(31, "class", "header__changes");
                    builder.AddAttribute(32, CssScope);
                    builder.OpenElement(33, "button");
                    builder.AddAttribute(34, "class", "header__cancel");
                    builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavBackwards));
                    builder.AddAttribute(36, CssScope);
                    builder.AddMarkupContent(37, "<span class=\"fas fa-xmark fa-lg\" b-n2e4oyexow></span>");
                    builder.CloseElement();

                    if (_loadingSave)
                    {
                        builder.AddMarkupContent(38, "<div class=\"spinner-border header__spinner\" role=\"status\" b-n2e4oyexow></div>");
                    }
                    else
                    {
                        builder.OpenElement(39, "button");
                        builder.AddAttribute(40, "class", "header__save");
                        builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
                        builder.AddAttribute(42, CssScope);
                        builder.AddMarkupContent(43, "<span class=\"fas fa-check fa-lg\" b-n2e4oyexow></span>");
                        builder.CloseElement();
                    }

                    builder.CloseElement();
                }

                // The delete menu is offered only to the owner, when nothing is pending and the
                // recipe was found.
                if (!_isReadOnlyMode && !_isChanged && _imageInfo == null && !_showRecipeDeletedMessage)
                {
                    builder.OpenComponent<DropdownMenu>(44);
                    builder.AddAttribute(45, "DropdownStyle", "margin-right: 10px; margin-top: -5px; width: 150px;");
                    builder.AddAttribute(46, "ButtonContent", (RenderFragment)(buttonBuilder =>
                    {
                        buttonBuilder.AddMarkupContent(47, "<button class=\"header__ellipsis\" b-n2e4oyexow><span class=\"fas fa-ellipsis fa-lg\" b-n2e4oyexow></span></button>");
                    }));
                    builder.AddAttribute(48, "MenuItemsContent", (RenderFragment)(menuBuilder =>
                    {
                        menuBuilder.OpenComponent<DropdownMenuItem>(49);
                        menuBuilder.AddAttribute(50, "Style", "color: var(--error); background-color: var(--primary);");
                        menuBuilder.AddAttribute(51, "OnClick", EventCallback.Factory.Create(this, OpenConfirmDeleteModalAsync));
                        menuBuilder.AddAttribute(52, "ChildContent", (RenderFragment)(itemBuilder =>
                        {
                            itemBuilder.AddMarkupContent(53, "Delete<span class=\"fas fa-trash-can fa-lg\" b-n2e4oyexow></span>");
                        }));
                        menuBuilder.CloseComponent();
                    }));
                    builder.CloseComponent();
                }
                else if (_isReadOnlyMode && !_isChanged && _imageInfo == null && !_showRecipeDeletedMessage)
                {
                    if (_loadingSave)
                    {
                        builder.AddMarkupContent(54, "<div class=\"spinner-border header__spinner-publish\" style=\"margin-right: 15px;\" role=\"status\" b-n2e4oyexow></div>");
                    }
                    else
                    {
                        builder.OpenElement(55, "button");
                        builder.AddAttribute(56, "class", "header__download");
                        builder.AddAttribute(57, "style", _loadingPage ? "visibility: hidden;" : "");
                        builder.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveRecipeToProfile));
                        builder.AddAttribute(59, CssScope);
                        builder.AddMarkupContent(60, "<span class=\"fas fa-download fa-2x\" b-n2e4oyexow></span>");
                        builder.CloseElement();
                    }
                }
                else if (!_isChanged && _imageInfo == null)
                {
                    builder.AddMarkupContent(61, "<div style=\"height: 30px; width: 43px;\" b-n2e4oyexow></div>");
                }

                builder.CloseElement();
            }

            if (_loadingPage)
            {
                builder.OpenElement(62, "div");
                builder.AddAttribute(63, "style", "margin-top: 3.5rem;");
                builder.AddAttribute(64, CssScope);
                builder.OpenComponent<Loading>(65);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else if (_showRecipeDeletedMessage)
            {
                builder.OpenElement(66, "div");
                builder.AddAttribute(67, "style", "margin-top: 5rem;text-align: center; font-size: var(--md-text); color: var(--main2-text);");
                builder.AddAttribute(68, CssScope);
                // AddContent encodes the text, so the username is rendered as plain text.
                builder.AddContent(69, "Oops! Looks like " + Username + " has deleted this recipe.");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(70, "div");
                builder.AddAttribute(71, "style", "padding-bottom: 5rem; padding-top: 15px; margin-top: 3.5rem;");
                builder.AddAttribute(72, CssScope);

                builder.OpenComponent<AuthorRow>(73);
                builder.AddAttribute(74, "Author", _author);
                builder.AddAttribute(75, "EditedBy", _recipe.EditedBy);
                builder.CloseComponent();
                builder.AddMarkupContent(76, "\r\n        ");

                builder.OpenElement(77, "div");
                builder.AddAttribute(78, "class", "recipe-title");
                builder.AddAttribute(79, CssScope);
                builder.OpenElement(80, "div");
                builder.AddAttribute(81, "style", "font-weight: 500; font-size: var(--lg-text);");
                builder.AddAttribute(82, CssScope);
                builder.AddContent(83, _recipe.Name);
                builder.CloseElement();

                if (!_isReadOnlyMode)
                {
                    builder.OpenElement(84, "button");
                    builder.AddAttribute(85, "class", "recipe-title__icon");
                    builder.AddAttribute(86, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenEditNameModalAsync));
                    builder.AddAttribute(87, CssScope);
                    builder.AddMarkupContent(88, "<span class=\"fas fa-pen fa-lg\" b-n2e4oyexow></span>");
                    builder.CloseElement();
                }

                builder.CloseElement();

                if (_recipePic != null)
                {
                    builder.OpenElement(89, "div");
                    builder.AddAttribute(90, "class", "recipe-image");
                    builder.AddAttribute(91, CssScope);
                    builder.OpenElement(92, "img");
                    builder.AddAttribute(93, "class", "recipe-image__pic");
                    builder.AddAttribute(94, "src", _recipePic);
                    builder.AddAttribute(95, CssScope);
                    builder.CloseElement();
                    builder.CloseElement();

                    // Changing the picture is offered only to the owner, and not for a favorited
                    // recipe. BrowseClick checks the same two conditions again.
                    if (!_isReadOnlyMode && !_recipe.IsFavorited)
                    {
                        builder.OpenElement(96, "div");
                        builder.AddAttribute(97, "class", "change-image__row");
                        builder.AddAttribute(98, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BrowseClick));
                        builder.AddAttribute(99, CssScope);
                        builder.AddMarkupContent(100, "<button class=\"change-image__icon\" b-n2e4oyexow><span class=\"fas fa-pen fa-lg\" b-n2e4oyexow></span></button>");
                        builder.CloseElement();
                    }
                }

                builder.OpenElement(101, "div");
                builder.AddAttribute(102, "class", "nutrition-header");
                builder.AddAttribute(103, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenOverallDetails));
                builder.AddAttribute(104, CssScope);
                builder.OpenComponent<EditRecipeFooter>(105);
                builder.AddAttribute(106, "NutrientLookUp", _nutrientLookup);
                builder.AddAttribute(107, "OnNutritionPositionChange", EventCallback.Factory.Create<NutritionHeaderPositionType>(this, OnNutritionPositionChange));
                builder.AddAttribute(108, "HeaderPosition", _headerPosition);
                builder.CloseComponent();
                builder.CloseElement();

                // A read-only viewer sees the servings count as text. The owner gets an input
                // whose ValueChanged writes into _recipe and whose NotifyChange runs
                // ServingsChanged to mark the change and refresh nutrients.
                if (_isReadOnlyMode)
                {
                    builder.OpenElement(109, "div");
                    builder.AddAttribute(110, "class", "readonly-servings");
                    builder.AddAttribute(111, CssScope);
                    builder.AddMarkupContent(112, "<div class=\"readonly-servings__title\" b-n2e4oyexow>Servings Per Recipe</div>\r\n                ");
                    builder.OpenElement(113, "div");
                    builder.AddAttribute(114, "class", "readonly-servings__amount");
                    builder.AddAttribute(115, CssScope);
                    builder.AddContent(116, _recipe.ServingsInRecipe);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenComponent<EditRecipeServingsInput>(117);
                    builder.AddAttribute(118, "InputId", "recipeServingsEditAmount");
                    builder.AddAttribute(119, "Label", "Servings Per Recipe");
                    builder.AddAttribute(120, "NotifyChange", EventCallback.Factory.Create<int>(this, ServingsChanged));
                    builder.AddAttribute(121, "Value", _recipe.ServingsInRecipe);
                    builder.AddAttribute(122, "ValueChanged", EventCallback.Factory.Create<int>(this, (int value) =>
                    {
                        _recipe.ServingsInRecipe = value;
                    }));
                    builder.CloseComponent();
                }

                // The Add Image row is the way in when there is no picture yet. It opens the same
                // picture selector as the pen button on an existing image.
                if (_recipePic == null && !_isReadOnlyMode && !_recipe.IsFavorited)
                {
                    builder.OpenElement(123, "div");
                    builder.AddAttribute(124, "class", "recipe-instructions");
                    builder.AddAttribute(125, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BrowseClick));
                    builder.AddAttribute(126, CssScope);
                    builder.AddMarkupContent(127, "<div b-n2e4oyexow><span class=\"fas fa-plus\" style=\"margin-right:10px;\" b-n2e4oyexow></span>Add Image</div>");
                    builder.CloseElement();
                }

                builder.OpenElement(128, "div");
                builder.AddAttribute(129, "id", "editRecipeBody");
                builder.AddAttribute(130, "style", "overflow: auto; " + (_isReadOnlyMode ? "padding-bottom: 10px;" : ""));
                builder.AddAttribute(131, CssScope);

                if (_recipe.Foods.Count > 0)
                {
                    builder.AddMarkupContent(132, "<div class=\"ingredients-header\" b-n2e4oyexow>Ingredients</div>");
                }

                builder.OpenComponent<EditRecipeBody>(133);
                builder.AddAttribute(134, "Recipe", _recipe);
                builder.AddAttribute(135, "OnDelete", EventCallback.Factory.Create<string>(this, DeleteIngredientFromRecipe));
                builder.AddAttribute(136, "OnOpen", EventCallback.Factory.Create<FoodViewItem>(this, OpenIngredientDetails));
                builder.AddAttribute(137, "IsReadOnly", _isReadOnlyMode);
                builder.AddAttribute(138, "Position", _headerPosition);
                builder.CloseComponent();

                if (!_isReadOnlyMode)
                {
                    builder.OpenElement(139, "div");
                    builder.AddAttribute(140, "class", "addfood-button");
                    // With no ingredients, the Add Food row drops its top border and grows taller,
                    // since no list sits above it.
                    builder.AddAttribute(141, "style", _recipe.Foods.Count == 0 ? "border-top: none; height: 4.5rem;" : "");
                    builder.AddAttribute(142, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenSearchToAdd));
                    builder.AddAttribute(143, CssScope);
                    builder.AddMarkupContent(144, "<div b-n2e4oyexow><span class=\"fas fa-plus\" style=\"margin-right:10px;\" b-n2e4oyexow></span>Add Food</div>");
                    builder.CloseElement();
                }

                builder.CloseElement();

                // The Add Instructions prompt shows only for the owner, when there are no
                // instructions and the textarea is not already open.
                if (string.IsNullOrWhiteSpace(_recipe.Instructions) && !_isReadOnlyMode && !_isEditInstructionsMode)
                {
                    builder.OpenElement(145, "div");
                    builder.AddAttribute(146, "class", "recipe-instructions");
                    builder.AddAttribute(147, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    {
                        _isEditInstructionsMode = true;
                    }));
                    builder.AddAttribute(148, CssScope);
                    builder.AddMarkupContent(149, "<div b-n2e4oyexow><span class=\"fas fa-plus\" style=\"margin-right:10px;\" b-n2e4oyexow></span>Add Instructions</div>");
                    builder.CloseElement();
                }

                if (_isEditInstructionsMode)
                {
                    builder.OpenElement(150, "div");
                    builder.AddAttribute(151, "class", "instructions-edit");
                    builder.AddAttribute(152, CssScope);
                    builder.AddMarkupContent(153, "<div class=\"instructions-edit__title\" b-n2e4oyexow>Instructions</div>\r\n                ");
                    // The textarea's oninput only updates the character count, while onchange
                    // writes _instructionsText. The browser's maxlength of 2000 matches the limit
                    // shown in the counter.
                    builder.OpenElement(154, "textarea");
                    builder.AddAttribute(155, "placeholder", "Enter instructions here...");
                    builder.AddAttribute(156, "rows", "10");
                    builder.AddAttribute(157, "maxlength", "2000");
                    builder.AddAttribute(158, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, UpdateCharacterCount));
                    builder.AddAttribute(159, "class", "instructions-edit__textarea");
                    builder.AddAttribute(160, "value", BindConverter.FormatValue(_instructionsText));
                    builder.AddAttribute(161, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => _instructionsText = value, _instructionsText));
                    builder.SetUpdatesAttributeName("value");
                    builder.AddAttribute(162, CssScope);
                    builder.CloseElement();
                    builder.AddMarkupContent(163, "\r\n                ");

                    builder.OpenElement(164, "div");
                    builder.AddAttribute(165, "class", "instructions-edit__bottom");
                    builder.AddAttribute(166, CssScope);
                    builder.OpenElement(167, "div");
                    builder.AddAttribute(168, "class", "instructions-edit__limit");
                    builder.AddAttribute(169, CssScope);
                    builder.AddContent(170, _instructionsCharCount);
                    builder.AddContent(171, "/2000");
                    builder.CloseElement();
                    builder.AddMarkupContent(172, "\r\n                    ");

                    builder.OpenElement(173, "div");
                    builder.AddAttribute(174, "class", "instructions-edit__buttons");
                    builder.AddAttribute(175, CssScope);
                    builder.OpenElement(176, "button");
                    builder.AddAttribute(177, "class", "header__cancel");
                    builder.AddAttribute(178, "style", "background-color:var(--main);");
                    // Cancel reverts the buffer and count to the saved instructions. Confirm
                    // commits them to the recipe and marks a change only if the text differs.
                    builder.AddAttribute(179, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, InstructionsChangeCancelled));
                    builder.AddAttribute(180, CssScope);
                    builder.AddMarkupContent(181, "<span class=\"fas fa-xmark fa-lg\" b-n2e4oyexow></span>");
                    builder.CloseElement();
                    builder.AddMarkupContent(182, "\r\n                        ");
                    builder.OpenElement(183, "button");
                    builder.AddAttribute(184, "class", "header__save");
                    builder.AddAttribute(185, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, InstructionsChanged));
                    builder.AddAttribute(186, CssScope);
                    builder.AddMarkupContent(187, "<span class=\"fas fa-check fa-lg\" b-n2e4oyexow></span>");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // Saved instructions are shown as text whenever the textarea is closed, for both
                // owner and viewer. Only the owner gets the pen button to reopen editing.
                if (!string.IsNullOrWhiteSpace(_recipe.Instructions) && !_isEditInstructionsMode)
                {
                    builder.OpenElement(188, "div");
                    builder.AddAttribute(189, "class", "instructions-display");
                    builder.AddAttribute(190, CssScope);
                    builder.OpenElement(191, "div");
                    builder.AddAttribute(192, "class", "instructions-display__top");
                    builder.AddAttribute(193, CssScope);
                    builder.AddMarkupContent(194, "<div class=\"instructions-display__title\" b-n2e4oyexow>Instructions</div>");

                    if (!_isReadOnlyMode)
                    {
                        builder.OpenElement(195, "button");
                        builder.AddAttribute(196, "class", "header__save");
                        builder.AddAttribute(197, "style", "color: var(--primary); margin-right: 0;");
                        builder.AddAttribute(198, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                        {
                            _isEditInstructionsMode = true;
                        }));
                        builder.AddAttribute(199, CssScope);
                        builder.AddMarkupContent(200, "<span class=\"fas fa-pen fa-lg\" b-n2e4oyexow></span>");
                        builder.CloseElement();
                    }

                    builder.CloseElement();
                    builder.AddMarkupContent(201, "\r\n                ");
                    builder.OpenElement(202, "div");
                    builder.AddAttribute(203, "class", "instructions-display__text");
                    builder.AddAttribute(204, CssScope);
                    // The text is HTML-encoded before newlines become line breaks, so only the
                    // inserted br tags act as markup. For example, "a<b\nc" renders as "a&lt;b<br
                    // />c".
                    builder.AddContent(205, new MarkupString(WebUtility.HtmlEncode(_recipe.Instructions).Replace("\n", "<br />")));
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            // The modals are rendered in every state so their references exist before any handler
            // opens them. This one lists the plans that still use the recipe, and its Yes and No
            // both leave the page.
            builder.OpenComponent<ListConfirmationModel>(206);
            builder.AddAttribute(207, "ApplyButtonName", "Yes");
            builder.AddAttribute(208, "DenyButtonName", "No");
            builder.AddAttribute(209, "ItemNameDeleting", _recipe.Name);
            builder.AddAttribute(210, "PostMessage", "Would you like to continue?");
            builder.AddAttribute(211, "OnApply", EventCallback.Factory.Create(this, DeleteRecipeFromPlans));
            builder.AddAttribute(212, "OnDeny", EventCallback.Factory.Create(this, DontDeleteRecipeFromPlans));
            builder.AddComponentReferenceCapture(213, component => _deleteRecipeFromPlansConfirmation = (ListConfirmationModel)component);
            builder.CloseComponent();
            builder.AddMarkupContent(214, "\r\n");

            // DeleteModal's OnClickDelete is wired to DeleteRecipe. The string it supplies is not
            // passed on, because DeleteRecipe reads _recipe.Id itself.
            builder.OpenComponent<DeleteModal>(215);
            builder.AddAttribute(216, "OnClickDelete", EventCallback.Factory.Create<string>(this, DeleteRecipe));
            builder.AddComponentReferenceCapture(217, component => _confirmDeleteModal = (DeleteModal)component);
            builder.CloseComponent();
            builder.AddMarkupContent(218, "\r\n");

            builder.OpenComponent<ConfirmationModal>(219);
            // Confirmation for leaving create mode. Yes leaves through NavBackwards without
            // saving.
            builder.AddAttribute(220, "OnApply", EventCallback.Factory.Create(this, NavBackwards));
            builder.AddAttribute(221, "ApplyButtonName", "Yes");
            builder.AddAttribute(222, "DenyButtonName", "No");
            builder.AddComponentReferenceCapture(223, component => _cancelNotification = (ConfirmationModal)component);
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            await InitializeAsync();
        }

        /// <summary>
        /// Sets the mode from the claims, loads the recipe for that mode, and falls back to a
        /// placeholder when nothing was found. It then decides the picture by requesting its URL,
        /// and only afterwards clears _loadingPage.
        /// </summary>
        protected async Task InitializeAsync()
        {
            var authState = await AuthenticationState;
            _authInfo = authState.User.Claims.ToUser();
            // The comparison is ordinal and case-sensitive. For example, Username "anna" with a
            // signed-in user "Anna" gives read-only mode.
            _isReadOnlyMode = Username != _authInfo.Username;

            WebLayout.ShowNav = _isReadOnlyMode;
            _headerPosition = _daySelectionService.RecipeHeaderPosition;

            if (_isReadOnlyMode)
            {
                await InitializeReadOnly();
            }
            else
            {
                await InitializePrivate();
            }

            // Both init paths return early and leave _recipe null when the services find nothing.
            // A placeholder with the requested Id and one serving keeps later code and rendering
            // working while the deleted message is shown.
            if (_recipe == null)
            {
                _recipe = new RecipeViewItem()
                {
                    ServingsInRecipe = 1,
                    Id = Id
                };

                _showRecipeDeletedMessage = true;
            }

            // The image is kept only if a GET on its URL succeeds. This replaces the unchecked URL
            // set by SetUpAuthorPane, so a recipe without an uploaded image shows the Add Image
            // row.
            var picUrl = _recipe.Id.ToImageUrl();
            using var picRes = await _httpClient.GetAsync(picUrl);
            _recipePic = picRes.IsSuccessStatusCode ? picUrl : null;
            _loadingPage = false;
        }

        /// <summary>
        /// Builds a parameter dictionary whose keys are the property names, for pushing this
        /// component through the page stack. RecipePublishInfo is always included, even when null.
        /// OnChange is added only when supplied, so otherwise the component's default callback
        /// stays in place.
        /// </summary>
        public static Dictionary<string, object> GetParameters(
            string username,
            string id,
            RecipePublishInfo recipePublishInfo = null,
            EventCallback<RecipeViewItem>? onChange = null)
        {
            var parameters = new Dictionary<string, object>
            {
                {nameof(Username), username },
                {nameof(Id), id },
                {nameof(RecipePublishInfo), recipePublishInfo },
            };

            if (onChange != null)
            {
                parameters.Add(nameof(OnChange), onChange);
            }

            return parameters;
        }

        /// <summary>
        /// Parameters for opening an existing recipe with all three parent callbacks. No
        /// RecipePublishInfo is included, so the component edits or views instead of creating.
        /// </summary>
        public static Dictionary<string, object> GetParameters(
            string username,
            string id,
            EventCallback onClose,
            EventCallback<RecipeViewItem> onChange,
            EventCallback<string> onDelete)
        {
            var parameters = new Dictionary<string, object>
            {
                {nameof(Username), username },
                {nameof(Id), id },
                {nameof(OnClose), onClose },
                {nameof(OnChange), onChange },
                {nameof(OnDelete), onDelete },
            };

            return parameters;
        }

        /// <summary>
        /// Loads another user's recipe through the state service and returns with _recipe null if
        /// none is found. Otherwise it fetches that user's profile so _username and _fullName
        /// describe the owner, not the viewer.
        /// </summary>
        protected async Task InitializeReadOnly()
        {
            _recipe = await _stateService.GetProfileRecipeAsync(Username, Id);

            if (_recipe == null)
            {
                return;
            }

            var user = await _globalUsersService.GetUserAsync(Username);
            _username = user.Username;
            _fullName = user.FullName;

            _nutrientLookup = _recipe.NutrientLookUp;

            SetUpAuthorPane();
        }

        /// <summary>
        /// Fills the name fields from the signed-in user. It then either builds a new unsaved
        /// recipe from RecipePublishInfo, or loads the user's recipe and copies its instructions
        /// into the edit buffer.
        /// </summary>
        protected async Task InitializePrivate()
        {
            _username = _authInfo.Username;
            _fullName = _authInfo.FullName;

            if (RecipePublishInfo != null)
            {
                // The new recipe gets no Id here, and the signed-in user is the author.
                // SetUpAuthorPane is not called on this path.
                _recipe = new RecipeViewItem()
                {
                    Name = RecipePublishInfo.RecipeName,
                    ServingsInRecipe = RecipePublishInfo.RecipeServings,
                    PublishDate = System.DateTime.UtcNow,
                };
                _author = _username;
            }
            else
            {
                _recipe = await _valtavanService.GetRecipeAsync(Id);
                if (_recipe == null)
                {
                    return;
                }
                _nutrientLookup = _recipe.NutrientLookUp;
                _instructionsText = _recipe.Instructions;
                // A recipe without instructions gives a count of 0 rather than throwing.
                _instructionsCharCount = _instructionsText?.Length ?? 0;

                SetUpAuthorPane();
            }
        }

        private void OnNutritionPositionChange(NutritionHeaderPositionType position)
        {
            _headerPosition = position;
        }

        /// <summary>
        /// Callback from PictureSelector. The preview switches to the chosen blob URL and the info
        /// is kept for upload on save. A null selection changes nothing.
        /// </summary>
        protected void SaveRecipeImageSelector(ImageInfo imageInfo)
        {
            if (_isReadOnlyMode)
            {
                return;
            }

            if (imageInfo != null)
            {
                _recipePic = imageInfo.BlobUrl;
                _imageInfo = imageInfo;
            }
        }

        /// <summary>
        /// A favorited recipe shows its original author, and any other recipe shows the loaded
        /// username. The image URL set here is not checked; InitializeAsync replaces it after its
        /// GET probe.
        /// </summary>
        protected void SetUpAuthorPane()
        {
            _author = _recipe.IsFavorited 
                ? _recipe.Author
                : _username;

            _recipePic = _recipe.Id.ToImageUrl();
        }

        protected void BrowseClick()
        {
            if (_isReadOnlyMode || _recipe.IsFavorited)
            {
                return;
            }

            // Opens the picture selector with this component's callback, the recipe id, and the
            // other flags and input id passed as they stand.
            var parameters = PictureSelector.GetParameters(EventCallback.Factory.Create<ImageInfo>(this, SaveRecipeImageSelector), false, true, "fileInput2", false, _recipe.Id);
            _pageStackService.PushPage<PictureSelector>(parameters);
        }

        /// <summary>
        /// Asks the service to delete the recipe. If it returns a non-empty list of plans, that
        /// list goes to the confirmation modal and the method stops, and caches, OnDelete and
        /// navigation are left to DeleteRecipeFromPlans or DontDeleteRecipeFromPlans. A null or
        /// empty list continues straight on.
        /// </summary>
        protected async Task DeleteRecipe()
        {
            var plansAffected = await _valtavanService.DeleteRecipeAsync(_recipe.Id);

            if (plansAffected != null && plansAffected.Count > 0)
            {
                _deleteRecipeFromPlansConfirmation.Open(plansAffected);
                return;
            }

            // The home and tag feed caches are cleared so those feeds are fetched again after the
            // deletion.
            _stateService.RemoveHomeFeedCache();
            _stateService.RemoveTagFeedCache();

            if (OnDelete.HasDelegate)
            {
                await OnDelete.InvokeAsync(Id);
            }

            await NavBackwards();
        }

        /// <summary>
        /// Runs when the user agrees to the removal from plans. It then does the same cache
        /// clearing, OnDelete notification and navigation as a deletion with no affected plans.
        /// </summary>
        protected async Task DeleteRecipeFromPlans()
        {
            await _valtavanService.DeleteRecipeFromPlansAsync(_recipe.Id);
            _stateService.RemoveHomeFeedCache();
            _stateService.RemoveTagFeedCache();

            if (OnDelete.HasDelegate)
            {
                await OnDelete.InvokeAsync(Id);
            }

            await NavBackwards();
        }

        /// <summary>
        /// Declining removal from plans only leaves the page. OnDelete is not raised and the caches
        /// are not cleared.
        /// </summary>
        protected async Task DontDeleteRecipeFromPlans()
        {
            await NavBackwards();
        }

        /// <summary>
        /// The modal receives the recipe id, but when its delete is clicked DeleteRecipe runs on
        /// _recipe.Id regardless.
        /// </summary>
        protected Task OpenConfirmDeleteModalAsync()
        {
            return _confirmDeleteModal.OpenAsync(_recipe.Id);
        }

        protected async Task OpenCancelNotification()
        {
            await _cancelNotification.OpenAsync("Are you sure you want to leave? You will lose your changes.");
        }

        /// <summary>
        /// Works on a copy of the list and assigns it back, so _recipe sees a new Foods collection.
        /// Only the first entry with the given UiId is removed, and an id that matches no entry
        /// makes First throw.
        /// </summary>
        protected void DeleteIngredientFromRecipe(string ingredientId)
        {
            var foods = _recipe.Foods.ToList();
            var deletedFood = foods.First(i => i.UiId == ingredientId);
            foods.Remove(deletedFood);
            _recipe.Foods = foods;
            _nutrientLookup = _recipe.NutrientLookUp;
            _isChanged = true;
        }

        /// <summary>
        /// The parent is notified first, then the page is popped, so the callback runs while this
        /// page is still on the stack.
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
        /// Opens the name editor with the current name. The callback marks a change only when the
        /// returned name differs, so confirming an unchanged name leaves the header as it was.
        /// </summary>
        protected void OpenEditNameModalAsync()
        {
            var parameters = EditName.GetParameters(
                EventCallback.Factory.Create<string>(
                    this,
                    (string newName) =>
                    {
                        if (_recipe.Name != newName)
                        {
                            _recipe.Name = newName;
                            _isChanged = true;
                        }
                    }),
                _recipe.Name);

            _pageStackService.PushPage<EditName>(parameters);
        }

        /// <summary>
        /// In create mode, the recipe is created with the checked diets and categories, then any
        /// chosen image is uploaded. After that, navigation goes back past the search page or to
        /// the profile tab. For an existing recipe, a favorited one goes to UpdateSavedRecipeAsync
        /// and an owned one to UpdateRecipeAsync. The image is uploaded next, then OnChange is
        /// raised and the page is left.
        /// </summary>
        protected async Task SaveAsync()
        {
            _loadingSave = true;
            if (RecipePublishInfo != null)
            {
                // Only the entries with IsChecked set are sent. For example, three diets with one
                // checked send a one-element array.
                var dietTypes = RecipePublishInfo.Diets.Where(item => item.IsChecked).Select(i => i.DietType).ToArray();
                var foodCategories = RecipePublishInfo.Categories.Where(item => item.IsChecked).Select(i => i.CategoryType).ToArray();
                await _valtavanService.CreateRecipeAsync(_recipe.ToHashModel(), dietTypes, foodCategories);

                if (_imageInfo != null)
                {
                    await PictureSelector.SaveToBlobAsync(_imageInfo, _jsRuntime, _httpClient);
                }

                if (RecipePublishInfo.CameFromSearchToAdd)
                {
                    if (OnChange.HasDelegate)
                    {
                        await OnChange.InvokeAsync(_recipe);
                    }

                    // When creation started from the search-to-add flow, two pages are popped, so
                    // the user returns past that page too. OnChange receives the new recipe before
                    // that happens.
                    _pageStackService.PopPageTwice();
                }
                else
                {
                    // Otherwise, the user goes to their own profile tab with none of the saved or
                    // created tabs selected.
                    var parameters = ProfilePage.GetParameters(
                        username: _authInfo.Username,
                        showSavedRecipeTab: false,
                        showSavedPlansTab: false,
                        showCreatedPlansTab: false);

                    _pageStackService.NavigateToPageOnSpecifiedTab<ProfilePage>(
                    TabType.Profile,
                    parameters);
                }
            }
            else
            {
                if (_recipe.IsFavorited)
                {
                    await _valtavanService.UpdateSavedRecipeAsync(_recipe);
                }
                else
                {
                    await _valtavanService.UpdateRecipeAsync(_recipe);
                }

                if (_imageInfo != null)
                {
                    await PictureSelector.SaveToBlobAsync(_imageInfo, _jsRuntime, _httpClient);
                }

                if (OnChange.HasDelegate)
                {
                    await OnChange.InvokeAsync(_recipe);
                }

                await NavBackwards();

                // The spinner flag is cleared only after the save and navigation calls have
                // completed.
                _loadingSave = false;
            }
        }

        /// <summary>
        /// Copies the viewed recipe into the signed-in user's saved recipes. In read-only mode
        /// _username holds the owner loaded by InitializeReadOnly, so the call gets the recipe id
        /// and its owner. Afterwards the profile opens on its saved-recipe tab.
        /// </summary>
        protected async Task SaveRecipeToProfile()
        {
            _loadingSave = true;
            await _valtavanService.SaveNewRecipeAsync(Id, _username);

            var parameters = ProfilePage.GetParameters(
                username: _authInfo.Username,
                showSavedRecipeTab: true,
                showSavedPlansTab: false,
                showCreatedPlansTab: false);

            _pageStackService.NavigateToPageOnSpecifiedTab<ProfilePage>(
                TabType.Profile,
                parameters);

            _loadingSave = false;
        }

        /// <summary>
        /// Opens the nutrition label for the whole recipe. Its close callback restores ShowNav to
        /// the value this mode uses.
        /// </summary>
        protected void OpenOverallDetails()
        {
            var parameters = NutritionLabelPopup.GetParameters(
                goalsUsername: null,
                item: _recipe,
                titleText: _recipe.Name,
                onClose: EventCallback.Factory.Create(
                this,
                () =>
                {
                    WebLayout.ShowNav = _isReadOnlyMode;
                }));

            _pageStackService.PushPage<NutritionLabelPopup>(parameters);
        }

        /// <summary>
        /// Opens an ingredient's details, read-only when the page is. ChangeIngredient receives
        /// whether the ingredient was edited.
        /// </summary>
        protected void OpenIngredientDetails(FoodViewItem ingredient)
        {
            var parameters = PlanIngredientPopup.GetParameters(
                EventCallback.Factory.Create<bool>(this, ChangeIngredient),
                ingredient,
                _isReadOnlyMode);

            _pageStackService.PushPage<PlanIngredientPopup>(parameters);
        }

        /// <summary>
        /// ShowNav is restored first on every close. The change flag and the nutrient refresh
        /// follow only when the owner actually changed the ingredient.
        /// </summary>
        protected void ChangeIngredient(bool ingredientHasChanged)
        {
            WebLayout.ShowNav = _isReadOnlyMode ? true : false;

            if (!ingredientHasChanged || _isReadOnlyMode)
            {
                return;
            }

            _isChanged = true;
            _nutrientLookup = _recipe.NutrientLookUp;
        }

        /// <summary>
        /// By the time this runs the new servings value is already in _recipe, so the nutrients are
        /// recalculated from the recipe itself.
        /// </summary>
        protected void ServingsChanged(int value)
        {
            _isChanged = true;
            _nutrientLookup = _recipe.NutrientLookUp;
        }

        /// <summary>
        /// Opens the food search. A chosen food comes back through SaveSearchToAdd.
        /// </summary>
        protected void OpenSearchToAdd()
        {
            var parameters = AddIngredientOrRecipe.GetParameters(
                false,
                onAddFood: EventCallback.Factory.Create<FoodViewItem>(
                    this,
                    SaveSearchToAdd));

            _pageStackService.PushPage<AddIngredientOrRecipe>(parameters);
        }

        /// <summary>
        /// Merges a chosen food into a copy of the list. Every existing entry with the same Id is
        /// removed, and its amount is added only when the unit name matches. The merged entry is
        /// then appended. For example, 2 cup rice plus 1 cup rice gives one 3 cup entry, while
        /// adding 100 g rice to 2 cup rice leaves only the 100 g entry.
        /// </summary>
        protected void SaveSearchToAdd(FoodViewItem newFood)
        {
            // A new FoodViewItem is built from the chosen food, so amounts are added to this
            // object and not to the one the search page passed in.
            var food = new FoodViewItem(newFood);
            var foods = _recipe.Foods.ToList();
            var removeFoods = new List<FoodViewItem>();

            foreach (var oldFood in foods)
            {
                if (oldFood.Id == food.Id)
                {
                    if (oldFood.UnitName == food.UnitName)
                    {
                        food.UnitAmount += oldFood.UnitAmount;
                    }

                    removeFoods.Add(oldFood);
                }
            }

            foreach (var removeFood in removeFoods)
            {
                foods.Remove(removeFood);
            }

            foods.Add(food);

            _recipe.Foods = foods;
            _nutrientLookup = _recipe.NutrientLookUp;
            _isChanged = true;
        }

        /// <summary>
        /// Commits the textarea buffer to the recipe and marks a change only when the text differs,
        /// then closes the editor in either case.
        /// </summary>
        protected void InstructionsChanged()
        {
            if (_recipe.Instructions != _instructionsText)
            {
                _isChanged = true;
                _recipe.Instructions = _instructionsText;
            }

            _isEditInstructionsMode = false;
        }

        /// <summary>
        /// Discards the buffer by reloading it from the recipe, and recomputes the count so the
        /// next edit starts from the saved length.
        /// </summary>
        protected void InstructionsChangeCancelled()
        {
            _instructionsText = _recipe.Instructions;
            _instructionsCharCount = _instructionsText?.Length ?? 0;
            _isEditInstructionsMode = false;
        }

        /// <summary>
        /// Counts the raw input value on each keystroke. A null value counts as 0.
        /// </summary>
        protected void UpdateCharacterCount(ChangeEventArgs e)
        {
            _instructionsCharCount = e.Value?.ToString()?.Length ?? 0;
        }
    }
}
