/*
 * Lets the user pick a food or recipe and hand it to the parent through OnAddFood or OnAddRecipe.
 * The picked item comes from four sources: the remote food search, the recent-food history, the
 * user's own foods and recipes, or a barcode scan. A keyup starts a 300 ms one-shot timer, and
 * only the last timer runs FilterResultsAsync. That method fills the remote common and branded
 * lists and filters the locally cached foods and recipes, which the tab handlers load once on
 * first visit. Selecting a row pushes an add page through the page stack, and the "+" and "Add
 * Food" buttons add at once. Every food add goes through SaveRecentFoodToCache before OnAddFood,
 * so it lands in the history.
 */
#nullable disable

using ValtaVan.UILibrary.Components.MainLayout;
using ValtaVan.UILibrary.Components.Profile;
using ValtaVan.UILibrary.Components.Profile.Food;
using ValtaVan.UILibrary.Components.Profile.Recipe;
using ValtaVan.UILibrary.Models;
using ValtaVan.UILibrary.Services;
using ValtaVan.UILibrary.Adapters;
using ValtaVan.UILibrary.Extensions;
using ValtaVan.UILibrary.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ValtaVan.Models.FoodApi;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using ValtaVan.UILibrary.Authentication;
using ValtaVan.Models.User;
using ValtaVan.Models.Food;

namespace ValtaVan.UILibrary.Components.UI;
public class AddIngredientOrRecipe : ComponentBase, IDisposable
{
    /// <summary>
    /// Added as a bare attribute to every element and written into every markup string, so style
    /// rules keyed to this attribute reach this markup. New elements need it too or they will not
    /// be styled.
    /// </summary>
    private const string CssScope = "b-il05z5xqtk";
    /// <summary>
    /// Inline style given to whichever tab header's flag is set; the other headers get an empty
    /// style.
    /// </summary>
    private const string ActiveTabStyle = "color: var(--main-text); border-bottom: 2px solid var(--main-text);";
    /// <summary>
    /// Shared loading markup, rendered in place of a list while that list's loading flag is true.
    /// </summary>
    private const string SpinnerMarkup = "<div style=\"display: flex; align-items: center; justify-content: center; background-color: var(--main); height: 3.5rem;\" b-il05z5xqtk><div class=\"spinner-border\" role=\"status\" style=\"margin: 15px\" b-il05z5xqtk></div></div>";
    /// <summary>
    /// Photo URL treated as "no photo": rows whose PhotoUrl is null or equal to this value draw a
    /// bowl icon instead of an img.
    /// </summary>
    private const string PlaceholderPhotoUrl = "https://d2eawub7utcl6.cloudfront.net/images/nix-apple-grey.png";

    /// <summary>
    /// Set by the reference capture at the end of BuildRenderTree, so it is null until the first
    /// render has finished.
    /// </summary>
    private NotificationPane _notification;

    /// <summary>
    /// Assigned by a reference capture during render, like the confirmation modal and the
    /// notification pane; the scan callback uses it to show progress.
    /// </summary>
    protected LoadingModal loadingModal { get; set; }
    [Inject]
    private INutritionixService _nutritionixService { get; set; }
    [Inject]
    private IRecentFoodsService _recentFoodsService { get; set; }
    [Inject]
    private IValtaVanService _valtaVanService { get; set; }
    [Inject]
    private MauiMessenger _mauiMessenger { get; set; }
    [Inject]
    private IPageStackService _pageStackService { get; set; }

    [Parameter]
    public bool ShowRecipesTab { get; set; }

    [Parameter]
    public bool AllowRecipeButtons { get; set; }

    [Parameter]
    public EventCallback OnClose { get; set; }

    [Parameter]
    public EventCallback<FoodViewItem> OnAddFood { get; set; }

    [Parameter]
    public EventCallback<RecipeServingsAmountViewItem> OnAddRecipe { get; set; }

    /// <summary>
    /// Awaited once in OnInitializedAsync to turn the user's claims into _authInfo.
    /// </summary>
    [CascadingParameter]
    private Task<AuthenticationState> AuthenticationState { get; set; }

    /// <summary>
    /// Must be cascaded in: OnInitializedAsync writes ShowNav on it before any await.
    /// </summary>
    [CascadingParameter]
    private MainLayoutWeb WebLayout { get; set; }

    private bool _loadingSave;
    /// <summary>
    /// Starts true so the History spinner shows on the first render; it is cleared once the recent
    /// foods have arrived.
    /// </summary>
    private bool _historyIsLoading = true;
    /// <summary>
    /// Updated on every input event by the binder. A whitespace-only value counts as empty in every
    /// filter below because they all trim first.
    /// </summary>
    private string searchText = string.Empty;
    /// <summary>
    /// Toggled by FilterChanged: true means the next call sorts the history by name, false means it
    /// restores the service's order.
    /// </summary>
    private bool filterByRecent = true;
    private IReadOnlyList<FoodViewItem> _historyDisplay = Array.Empty<FoodViewItem>();
    /// <summary>
    /// Load-once guards for _myRecipes and _myIngredients. ArrivedFromNewRecipe clears the recipe
    /// guard to force a reload.
    /// </summary>
    private bool _defaultRecipesAreLoaded;
    private bool _defaultIngredientsAreLoaded;
    /// <summary>
    /// Lookup starts as the active tab. The three tab flags are kept mutually exclusive by the tab
    /// click handlers.
    /// </summary>
    private bool lookupFoodsTabActive = true;
    private bool _ingredientsAreLoading;
    private bool _recipesAreLoading;
    private bool brandedActive = true;

    /// <summary>
    /// Holds the pending debounce timer so the next keyup can dispose it before starting a new one.
    /// </summary>
    private System.Threading.Timer timer = null;

    /// <summary>
    /// What the My Recipes and My Foods tabs render. They are rebuilt from _myRecipes and
    /// _myIngredients by the filter and tab methods, never fetched directly.
    /// </summary>
    private IReadOnlyList<RecipeServingsAmountViewItem> myRecipesSearchResults = Array.Empty<RecipeServingsAmountViewItem>();
    private IReadOnlyList<FoodViewItem> myFoodSearchResults = Array.Empty<FoodViewItem>();

    /// <summary>
    /// Results of the remote search. When both are empty, the lookup tab shows the history instead.
    /// </summary>
    private IReadOnlyList<TypeAheadCommon> commonFoodSearchResults = Array.Empty<TypeAheadCommon>();
    private IReadOnlyList<TypeAheadBranded> brandedFoodSearchResults = Array.Empty<TypeAheadBranded>();

    /// <summary>
    /// Full local collections that the search results above are filtered from. They stay empty
    /// until the matching tab has loaded them once.
    /// </summary>
    private IReadOnlyList<RecipeViewItem> _myRecipes = Array.Empty<RecipeViewItem>();
    private IReadOnlyList<FoodViewItem> _myIngredients = Array.Empty<FoodViewItem>();

    /// <summary>
    /// Cleared by every tab handler. SearchBarcodeManually reads it and rejects blank text.
    /// </summary>
    private string barcodeManuallyText;

    private bool myFoodsTabActive;
    private bool recipeTabActive;
    private bool commonActive;

    private ConfirmationModal _confirmationModal;

    private ValtaVanUser _authInfo;

    /// <summary>
    /// Sequence numbers are fixed literals on purpose: the renderer diffs by them. Each must stay
    /// tied to its code position and must not be computed or reused in loops.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Header with back button, search box and tabs
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "addwindow__header");
        builder.AddAttribute(2, CssScope);

        builder.OpenElement(3, "button");
        builder.AddAttribute(4, "class", "back-button");
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
        builder.AddAttribute(6, CssScope);
        builder.AddMarkupContent(7, "<span class=\"fas fa-angle-left fa-lg\" b-il05z5xqtk></span>");
        builder.CloseElement();
        builder.AddMarkupContent(8, "\r\n    ");

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "search");
        builder.AddAttribute(11, CssScope);
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "style", "display: flex; align-items: center;");
        builder.AddAttribute(14, CssScope);
        builder.AddMarkupContent(15, "<div class=\"search-icon\" b-il05z5xqtk><span class=\"fas fa-magnifying-glass fa-lg\" style=\"color:var(--main-text);\" b-il05z5xqtk></span></div>\r\n            ");
        builder.OpenElement(16, "input");
        builder.AddAttribute(17, "type", "search");
        builder.AddAttribute(18, "placeholder", "Search for food...");
        // Keyup restarts the debounce timer. The oninput binder below has already copied the typed
        // text into searchText by then, so the timer's search sees the new text.
        builder.AddAttribute(19, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, FilterResults));
        builder.AddAttribute(20, "value", BindConverter.FormatValue(searchText));
        builder.AddAttribute(21, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => searchText = value, searchText));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(22, CssScope);
        builder.CloseElement();
        builder.CloseElement();

        // The clear button exists only while there is text. It resets the text and filters
        // immediately, without the debounce.
        if (searchText.Length > 0)
        {
            builder.OpenElement(23, "button");
            builder.AddAttribute(24, "style", "color:var(--main-text); border: none; background-color:transparent; font-size:20px; padding:0 5px; margin:0;");
            builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearSearchAsync));
            builder.AddAttribute(26, CssScope);
            builder.AddContent(27, "X");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(28, "\r\n    ");

        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "tabs");
        builder.AddAttribute(31, CssScope);

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "style", lookupFoodsTabActive ? ActiveTabStyle : "");
        builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LookupFoodsTabClicked));
        builder.AddAttribute(35, CssScope);
        builder.AddContent(36, "Food Lookup");
        builder.CloseElement();
        builder.AddMarkupContent(37, "\r\n        ");

        builder.OpenElement(38, "div");
        builder.AddAttribute(39, "style", myFoodsTabActive ? ActiveTabStyle : "");
        builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, MyFoodsTabClicked));
        builder.AddAttribute(41, CssScope);
        builder.AddContent(42, "My Foods");
        builder.CloseElement();

        // The recipes tab header appears only when the parent passed ShowRecipesTab; the other
        // headers always render.
        if (ShowRecipesTab)
        {
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "style", recipeTabActive ? ActiveTabStyle : "");
            builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RecipeTabClicked));
            builder.AddAttribute(46, CssScope);
            builder.AddContent(47, "My Recipes");
            builder.CloseElement();
        }

        builder.OpenElement(48, "div");
        // Scan is not a tab: it sets no flag and only starts the device barcode scanner through
        // OpenBarcodePage.
        builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenBarcodePage));
        builder.AddAttribute(50, CssScope);
        builder.AddContent(51, "Scan");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(52, "\r\n");

        // Body
        builder.OpenElement(53, "div");
        builder.AddAttribute(54, "id", "overviewBody");
        builder.AddAttribute(55, "class", "body");
        builder.AddAttribute(56, CssScope);

        // The tab flags are exclusive, so at most one of the recipe, my-foods and lookup sections
        // below renders.
        if (recipeTabActive)
        {
            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "style", "padding-top:10px;");
            builder.AddAttribute(59, CssScope);

            // Recipe buttons are hidden while recipes load and when the parent did not allow them.
            // "Edit Recipes" also needs at least one result to show.
            if (!_recipesAreLoading && AllowRecipeButtons)
            {
                builder.OpenElement(60, "div");
                builder.AddAttribute(61, "class", "meal-buttons");
                builder.AddAttribute(62, CssScope);

                if (myRecipesSearchResults.Count > 0)
                {
                    builder.OpenElement(63, "button");
                    builder.AddAttribute(64, "class", "new-meal-button");
                    builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToProfile));
                    builder.AddAttribute(66, CssScope);
                    builder.AddMarkupContent(67, "<span class=\"fas fa-pen fa-lg\" style=\"padding-right: 5px;\" b-il05z5xqtk></span> Edit Recipes");
                    builder.CloseElement();
                }

                builder.OpenElement(68, "button");
                builder.AddAttribute(69, "class", "new-meal-button");
                builder.AddAttribute(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToCreateNewRecipe));
                builder.AddAttribute(71, CssScope);
                builder.AddMarkupContent(72, "<span class=\"fas fa-plus fa-lg\" style=\"padding-right: 5px;\" b-il05z5xqtk></span> New Recipe");
                builder.CloseElement();

                builder.CloseElement();
            }

            if (_recipesAreLoading)
            {
                builder.AddMarkupContent(73, SpinnerMarkup);
            }
            else if (myRecipesSearchResults.Count == 0)
            {
                // Chooses between the "none created" text and the "no search results" text by
                // whether a search is active, since an empty list can mean either.
                if (string.IsNullOrWhiteSpace(searchText))
                {
                    builder.AddMarkupContent(74, "<div style=\"font-size:14px; color:var(--main2-text); padding: 5px 10px; font-size: var(--md-text);\" b-il05z5xqtk>No meals have been created yet.</div>");
                }
                else
                {
                    builder.OpenElement(75, "div");
                    builder.AddAttribute(76, "style", "font-size:var(--md-text); color:var(--main-text); padding: 5px 10px;");
                    builder.AddAttribute(77, CssScope);
                    builder.AddContent(78, "No search results for \"");
                    builder.AddContent(79, searchText);
                    builder.AddContent(80, "\" in My Recipes.");
                    builder.CloseElement();
                }
            }
            else
            {
                foreach (var recipe in myRecipesSearchResults)
                {
                    builder.OpenComponent<RecipeAddRow>(81);
                    // Each lambda captures its own loop variable, so every row's callbacks act on
                    // that row's recipe.
                    builder.AddAttribute(82, "OnQuickAdd", EventCallback.Factory.Create(this, () => QuickAddMyRecipe(recipe)));
                    builder.AddAttribute(83, "OnRowSelect", EventCallback.Factory.Create(this, () => RecipeRowSelected(recipe)));
                    builder.AddAttribute(84, "RecipeId", recipe.Id);
                    builder.AddAttribute(85, "Name", recipe.Name);
                    builder.AddAttribute(86, "Servings", (double?)recipe.Servings);
                    builder.CloseComponent();
                }
            }

            builder.CloseElement();
        }

        if (myFoodsTabActive)
        {
            builder.OpenElement(87, "div");
            builder.AddAttribute(88, "style", "display: flex; justify-content: space-between; padding-top: 10px;");
            builder.AddAttribute(89, CssScope);
            builder.AddMarkupContent(90, "<div style=\"font-size:var(--lg-text); font-weight:bold; padding: 10px;\" b-il05z5xqtk>My Foods</div>\r\n            ");
            builder.OpenElement(91, "button");
            builder.AddAttribute(92, "style", "margin: 5px 0; border-radius:15px; font-size:var(--md-text); font-weight:bold; color: var(--secondary-text); background-color:var(--secondary); padding:3px 10px;");
            builder.AddAttribute(93, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowFoodOverview));
            builder.AddAttribute(94, CssScope);
            builder.AddContent(95, "Manage");
            builder.CloseElement();
            builder.CloseElement();

            // While the first load runs, the spinner replaces the list.
            if (_ingredientsAreLoading)
            {
                builder.AddMarkupContent(96, SpinnerMarkup);
            }
            else if (myFoodSearchResults.Count == 0)
            {
                if (string.IsNullOrWhiteSpace(searchText))
                {
                    builder.AddMarkupContent(97, "<div style=\"font-size:var(--md-text); color:var(--main-text); padding: 5px 10px;\" b-il05z5xqtk>No custom foods have been created. This is a great place to create one if you cannot find it in the \"Food Lookup\".</div>\r\n                ");
                    builder.AddMarkupContent(98, "<div style=\"font-size:var(--md-text); color:var(--main-text); padding: 5px 10px; margin-top: 5px;\" b-il05z5xqtk>Click \"Manage\" above to get started!</div>");
                }
                else
                {
                    builder.OpenElement(99, "div");
                    builder.AddAttribute(100, "style", "font-size:var(--md-text); color:var(--main-text); padding: 5px 10px;");
                    builder.AddAttribute(101, CssScope);
                    builder.AddContent(102, "No search results for \"");
                    builder.AddContent(103, searchText);
                    builder.AddContent(104, "\" in My Foods.");
                    builder.CloseElement();
                }
            }
            else
            {
                foreach (var myFood in myFoodSearchResults)
                {
                    builder.OpenElement(105, "div");
                    builder.AddAttribute(106, "class", "my-row");
                    builder.AddAttribute(107, CssScope);

                    builder.OpenElement(108, "div");
                    builder.AddAttribute(109, "class", "myrow__description");
                    // Clicking a custom food's text opens the add page through the same path as a
                    // history row.
                    builder.AddAttribute(110, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HistoryRowSelected(myFood)));
                    builder.AddAttribute(111, CssScope);
                    builder.OpenElement(112, "div");
                    builder.AddAttribute(113, "class", "recent-row__name");
                    builder.AddAttribute(114, CssScope);
                    builder.AddContent(115, myFood.Name);
                    builder.CloseElement();
                    builder.AddMarkupContent(116, "\r\n                        ");
                    builder.OpenElement(117, "div");
                    builder.AddAttribute(118, "class", "recent-row__servings");
                    builder.AddAttribute(119, CssScope);
                    // Renders as brand, amount, unit. A brand of "Acme" with 2 and "cup" shows
                    // "Acme, 2 cup"; with no brand and no unit it shows "2 piece".
                    builder.AddContent(120, $"{GetBrandName(myFood.BrandName)}{myFood.UnitAmount} {GetUnitName(myFood.UnitName)}");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(121, "\r\n                    ");

                    builder.OpenElement(122, "button");
                    builder.AddAttribute(123, "class", "plus-button");
                    builder.AddAttribute(124, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => QuickAddHistoryOrMyFood(myFood)));
                    builder.AddAttribute(125, CssScope);
                    builder.AddMarkupContent(126, "<span class=\"fas fa-plus fa-lg\" b-il05z5xqtk></span>");
                    builder.CloseElement();

                    builder.CloseElement();
                }
            }
        }

        // History appears only on the lookup tab and only while no remote results are held. Any
        // search hit hides it until the search is cleared.
        if (lookupFoodsTabActive && brandedFoodSearchResults.Count == 0 && commonFoodSearchResults.Count == 0)
        {
            builder.AddMarkupContent(127, "<div style=\"display:flex; justify-content: space-between; padding-top: 10px;\" b-il05z5xqtk><div style=\"font-size:var(--lg-text); font-weight:bold; padding: 10px;\" b-il05z5xqtk>History</div></div>");

            if (_historyIsLoading)
            {
                builder.AddMarkupContent(128, SpinnerMarkup);
            }
            else if (_historyDisplay.Count == 0)
            {
                builder.AddMarkupContent(129, "<div style=\"font-size:var(--md-text); color:var(--main-text); padding: 5px 10px;\" b-il05z5xqtk>No search history is available yet. Use the search bar above to lookup foods to add.</div>");
            }
            else
            {
                foreach (var recent in _historyDisplay)
                {
                    builder.OpenElement(130, "div");
                    builder.AddAttribute(131, "class", "recent-row");
                    builder.AddAttribute(132, CssScope);

                    builder.OpenElement(133, "div");
                    builder.AddAttribute(134, "class", "recent-row__description");
                    builder.AddAttribute(135, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HistoryRowSelected(recent)));
                    builder.AddAttribute(136, CssScope);

                    builder.OpenElement(137, "div");
                    builder.AddAttribute(138, "class", "recent-row__image");
                    builder.AddAttribute(139, CssScope);
                    // Null or the shared "no photo" URL both fall back to the bowl icon.
                    if (recent.PhotoUrl != null && recent.PhotoUrl != PlaceholderPhotoUrl)
                    {
                        builder.OpenElement(140, "img");
                        builder.AddAttribute(141, "src", recent.PhotoUrl);
                        builder.AddAttribute(142, CssScope);
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.AddMarkupContent(143, "<div class=\"fas fa-bowl-rice fa-3x\" style=\"color: var(--primary2-text);\" b-il05z5xqtk></div>");
                    }
                    builder.CloseElement();
                    builder.AddMarkupContent(144, "\r\n                        ");

                    builder.OpenElement(145, "div");
                    builder.AddAttribute(146, "class", "recent-row__column");
                    builder.AddAttribute(147, CssScope);
                    builder.OpenElement(148, "div");
                    builder.AddAttribute(149, "class", "recent-row__name");
                    builder.AddAttribute(150, CssScope);
                    builder.AddContent(151, recent.Name);
                    builder.CloseElement();
                    builder.AddMarkupContent(152, "\r\n                            ");
                    builder.OpenElement(153, "div");
                    builder.AddAttribute(154, "class", "recent-row__servings");
                    builder.AddAttribute(155, CssScope);
                    builder.AddContent(156, $"{GetBrandName(recent.BrandName)}{recent.UnitAmount} {GetUnitName(recent.UnitName)}");
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                    builder.AddMarkupContent(157, "\r\n                    ");

                    builder.OpenElement(158, "button");
                    builder.AddAttribute(159, "class", "plus-button");
                    // The plus button adds the stored item as it is, skipping the add page.
                    builder.AddAttribute(160, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => QuickAddHistoryOrMyFood(recent)));
                    builder.AddAttribute(161, CssScope);
                    builder.AddMarkupContent(162, "<span class=\"fas fa-plus fa-lg\" b-il05z5xqtk></span>");
                    builder.CloseElement();

                    builder.CloseElement();
                }
            }
        }

        if (lookupFoodsTabActive)
        {
            if (brandedFoodSearchResults.Count > 0 || commonFoodSearchResults.Count > 0)
            {
                builder.AddMarkupContent(163, "<div style=\"padding:5px;\" b-il05z5xqtk></div>");

                // Draws branded results on the left and common results on the right, one pair per
                // row, until the longer list runs out. With 3 common and 5 branded there are 5
                // rows, and rows 3 and 4 (counting from 0) get a half-width spacer on the common
                // side.
                for (int i = 0; i < commonFoodSearchResults.Count || i < brandedFoodSearchResults.Count; i++)
                {
                    var common = i >= commonFoodSearchResults.Count ? null : commonFoodSearchResults[i];
                    var branded = i >= brandedFoodSearchResults.Count ? null : brandedFoodSearchResults[i];

                    builder.OpenElement(164, "div");
                    builder.AddAttribute(165, "style", "display: flex;");
                    builder.AddAttribute(166, CssScope);

                    if (branded is not null)
                    {
                        builder.OpenElement(167, "div");
                        builder.AddAttribute(168, "class", "common-branded-row");
                        builder.AddAttribute(169, CssScope);

                        builder.OpenElement(170, "div");
                        builder.AddAttribute(171, "class", "common-branded__details");
                        builder.AddAttribute(172, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => BrandedRowSelected(branded)));
                        builder.AddAttribute(173, CssScope);

                        builder.OpenElement(174, "div");
                        builder.AddAttribute(175, "class", "common-branded__image");
                        builder.AddAttribute(176, CssScope);
                        if (branded.PhotoUrl != null && branded.PhotoUrl != PlaceholderPhotoUrl)
                        {
                            builder.OpenElement(177, "img");
                            builder.AddAttribute(178, "src", branded.PhotoUrl);
                            builder.AddAttribute(179, CssScope);
                            builder.CloseElement();
                        }
                        else
                        {
                            builder.AddMarkupContent(180, "<div class=\"fas fa-bowl-rice fa-3x\" style=\"color: var(--primary);\" b-il05z5xqtk></div>");
                        }
                        builder.CloseElement();
                        builder.AddMarkupContent(181, "\r\n                            ");

                        builder.OpenElement(182, "div");
                        builder.AddAttribute(183, "class", "common-branded__name");
                        builder.AddAttribute(184, CssScope);
                        builder.AddContent(185, branded.FoodName);
                        builder.CloseElement();
                        builder.AddMarkupContent(186, "\r\n                            ");

                        builder.OpenElement(187, "div");
                        builder.AddAttribute(188, "class", "common-branded__servings");
                        builder.AddAttribute(189, CssScope);
                        builder.AddContent(190, $"{GetBrandName(branded.BrandName)}{branded.ServingQty} {GetUnitName(branded.ServingUnit)}");
                        builder.CloseElement();

                        builder.CloseElement();
                        builder.AddMarkupContent(191, "\r\n                        ");

                        builder.OpenElement(192, "button");
                        builder.AddAttribute(193, "class", "add-button");
                        // Branded quick add looks the item up by NixItemId.
                        builder.AddAttribute(194, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => QuickAddFood(branded.NixItemId, branded.ServingUnit, true)));
                        builder.AddAttribute(195, CssScope);
                        builder.AddContent(196, "Add Food");
                        builder.CloseElement();

                        builder.CloseElement();
                    }
                    else
                    {
                        // The spacer keeps the common column in the right half when the branded
                        // list is shorter.
                        builder.AddMarkupContent(197, "<div style=\"width:50%;\" b-il05z5xqtk></div>");
                    }

                    if (common is not null)
                    {
                        builder.OpenElement(198, "div");
                        builder.AddAttribute(199, "class", "common-branded-row");
                        builder.AddAttribute(200, CssScope);

                        builder.OpenElement(201, "div");
                        builder.AddAttribute(202, "class", "common-branded__details");
                        builder.AddAttribute(203, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CommonRowSelected(common)));
                        builder.AddAttribute(204, CssScope);

                        builder.OpenElement(205, "div");
                        builder.AddAttribute(206, "class", "common-branded__image");
                        builder.AddAttribute(207, CssScope);
                        if (common.PhotoUrl != null && common.PhotoUrl != PlaceholderPhotoUrl)
                        {
                            builder.OpenElement(208, "img");
                            builder.AddAttribute(209, "src", common.PhotoUrl);
                            builder.AddAttribute(210, CssScope);
                            builder.CloseElement();
                        }
                        else
                        {
                            builder.AddMarkupContent(211, "<div class=\"fas fa-bowl-rice fa-3x\" style=\"color: var(--primary);\" b-il05z5xqtk></div>");
                        }
                        builder.CloseElement();
                        builder.AddMarkupContent(212, "\r\n                            ");

                        builder.OpenElement(213, "div");
                        builder.AddAttribute(214, "class", "common-branded__name");
                        builder.AddAttribute(215, CssScope);
                        builder.AddContent(216, common.FoodName);
                        builder.CloseElement();
                        builder.AddMarkupContent(217, "\r\n                            ");

                        builder.OpenElement(218, "div");
                        builder.AddAttribute(219, "class", "common-branded__servings");
                        builder.AddAttribute(220, CssScope);
                        builder.AddContent(221, $"{common.ServingQty} {GetUnitName(common.ServingUnit)}");
                        builder.CloseElement();

                        builder.CloseElement();
                        builder.AddMarkupContent(222, "\r\n                        ");

                        builder.OpenElement(223, "button");
                        builder.AddAttribute(224, "class", "add-button");
                        // Common quick add passes FoodName as the id, because the common lookup
                        // goes by name.
                        builder.AddAttribute(225, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => QuickAddFood(common.FoodName, common.ServingUnit, false)));
                        builder.AddAttribute(226, CssScope);
                        builder.AddContent(227, "Add Food");
                        builder.CloseElement();

                        builder.CloseElement();
                    }
                    else
                    {
                        builder.AddMarkupContent(228, "<div style=\"width:50%;\" b-il05z5xqtk></div>");
                    }

                    builder.CloseElement();
                }
            }
        }

        builder.CloseElement();
        builder.AddMarkupContent(229, "\r\n\r\n");

        // Modals and notification
        builder.OpenComponent<ConfirmationModal>(230);
        builder.AddAttribute(231, "ApplyButtonName", "Okay");
        builder.AddComponentReferenceCapture(232, value => _confirmationModal = (ConfirmationModal)value);
        builder.CloseComponent();
        builder.AddMarkupContent(233, "\r\n");

        builder.OpenComponent<LoadingModal>(234);
        builder.AddComponentReferenceCapture(235, value => loadingModal = (LoadingModal)value);
        builder.CloseComponent();
        builder.AddMarkupContent(236, "\r\n");

        builder.OpenComponent<NotificationPane>(237);
        builder.AddAttribute(238, "ShowCheckMark", true);
        builder.AddAttribute(239, "ShowOnBottom", true);
        builder.AddAttribute(240, "IsOrange", true);
        builder.AddComponentReferenceCapture(241, value => _notification = (NotificationPane)value);
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // Hides the layout's navigation while this screen is open; it is not restored here.
        WebLayout.ShowNav = false;

        // Runs after the first render has begun, so the History spinner shows until both awaits
        // finish and _historyIsLoading is cleared.
        _historyDisplay = await _recentFoodsService.GetRecentFoods();
        _authInfo = (await AuthenticationState).User.Claims.ToUser();
        _historyIsLoading = false;
    }

    /// <summary>
    /// Builds the parameter dictionary that page stack calls take. The two bools are always set,
    /// and each callback is added only when supplied. An omitted callback stays a default
    /// EventCallback, whose InvokeAsync does nothing, so adds and close still run their own steps.
    /// </summary>
    public static Dictionary<string, object> GetParameters(bool showRecipesTab = false, EventCallback? onClose = null, EventCallback<FoodViewItem>? onAddFood = null, EventCallback<RecipeServingsAmountViewItem>? onAddRecipe = null, bool allowRecipeButtons = false)
    {
        var parameters = new Dictionary<string, object> {
            {nameof(ShowRecipesTab), showRecipesTab },
            { nameof(AllowRecipeButtons), allowRecipeButtons }
        };

        if (onClose is not null)
        {
            parameters.Add(nameof(OnClose), onClose);
        }

        if (onAddFood is not null)
        {
            parameters.Add(nameof(OnAddFood), onAddFood);
        }

        if (onAddRecipe is not null)
        {
            parameters.Add(nameof(OnAddRecipe), onAddRecipe);
        }



        return parameters;
    }

    /// <summary>
    /// Opens the current user's profile page on the Profile tab, then resets the Log tab's stack
    /// without navigating to it. _authInfo must already be set by OnInitializedAsync.
    /// </summary>
    private void NavigateToProfile()
    {

        var profileParamesters = ProfilePage.GetParameters(_authInfo.Username, false, false, false);
        _pageStackService.NavigateToPageOnSpecifiedTab<ProfilePage>(TabType.Profile, profileParamesters);

        _pageStackService.ResetTabDontNavigate(TabType.Log);
    }

    private void NavigateToCreateNewRecipe()
    {
        // Passes ArrivedFromNewRecipe as the callback the recipe-creation page reports back
        // through.
        var newRecipeParameters = NewRecipeStep1.GetParameters(EventCallback.Factory.Create<bool>(this, ArrivedFromNewRecipe), true);
        _pageStackService.PushPage<NewRecipeStep1>(newRecipeParameters);
    }

    /// <summary>
    /// When a recipe was created, resets the Profile tab's stack and clears the recipe guard.
    /// RecipeTabClicked then refetches recipes, so the new one is listed, and switches to the
    /// recipes tab. When no recipe was created, nothing changes.
    /// </summary>
    private async Task ArrivedFromNewRecipe(bool newRecipeWasCreated)
    {
        if (newRecipeWasCreated)
        {
            _pageStackService.ResetTabDontNavigate(TabType.Profile);

            _defaultRecipesAreLoaded = false;

            await RecipeTabClicked();
        }
    }

    private void ShowFoodOverview()
    {
        var parameters = IngredientsOverview.GetParameters(EventCallback.Factory.Create(this, CloseMyFoodsOverview));
        _pageStackService.PushPage<IngredientsOverview>(parameters);
    }

    /// <summary>
    /// Runs when the Manage page closes. It always refetches the user's foods, so edits made there
    /// show up, and it reapplies the current search text. It does not touch
    /// _defaultIngredientsAreLoaded.
    /// </summary>
    private async Task CloseMyFoodsOverview()
    {
        var ingredients = await _valtaVanService.GetAllFoods();

        _myIngredients = ingredients.OrderByDescending(f => f.Created).ToArray();

        // Empty text keeps every food, newest Created first. Otherwise a food matches when its
        // trimmed, lowercased DisplayText contains the trimmed, lowercased search text: " Oat "
        // matches "Rolled Oats".
        myFoodSearchResults = string.IsNullOrWhiteSpace(searchText) ?
            _myIngredients.OrderByDescending(f => f.Created).ToArray() :
            _myIngredients.Where(i => i.DisplayText.ToLower().Trim().Contains(searchText?.Trim().ToLower() ?? "")).OrderByDescending(f => f.Created).ToArray();
    }

    /// <summary>
    /// Fetches the user's foods at most once. The name order set here is replaced by Created order
    /// wherever the results are built.
    /// </summary>
    private async Task LoadDefaultIngredientsAsync()
    {
        if (_defaultIngredientsAreLoaded)
            return;

        var ingredients = await _valtaVanService!.GetAllFoods();
        _myIngredients = ingredients.OrderBy(i => i.Name).ToArray();
        _defaultIngredientsAreLoaded = true;
    }

    /// <summary>
    /// Fetches detailed recipes at most once, newest PublishDate first. The recipe results keep
    /// this order because the filters only select and filter.
    /// </summary>
    private async Task LoadDefaultRecipesAsync()
    {
        if (_defaultRecipesAreLoaded)
            return;

        var recipes = await _valtaVanService!.GetDetailedRecipes();

        _myRecipes = recipes.OrderByDescending(i => i.PublishDate).ToArray();
        _defaultRecipesAreLoaded = true;
    }

    /// <summary>
    /// Returns the brand followed by ", " so it can be prefixed to the serving text, or an empty
    /// string when there is no brand.
    /// </summary>
    private string GetBrandName(string brandName)
    {
        if (brandName != null)
        {
            return brandName + ", ";
        }

        return "";
    }

    /// <summary>
    /// A null unit is shown as "piece", so an item with amount 1 and no unit reads "1 piece".
    /// </summary>
    private string GetUnitName(string unitName)
    {
        if (unitName != null)
        {

            return unitName;
        }

        return "piece";
    }

    /// <summary>
    /// Refetches recent foods on every call and alternates order. The first call, with
    /// filterByRecent at its initial true, sorts by Name descending; the next shows the service's
    /// order; and so on.
    /// </summary>
    private async Task FilterChanged()
    {
        var items = await _recentFoodsService.GetRecentFoods();



        if (filterByRecent)
        {
            _historyDisplay = items.OrderByDescending(h => h.Name).ToArray();
            filterByRecent = false;
        }
        else
        {
            _historyDisplay = items;


            filterByRecent = true;
        }
    }

    /// <summary>
    /// Needs the row's Id to exist in _myRecipes, since First throws InvalidOperationException when
    /// nothing matches. The rows come from _myRecipes, so they do. The add page gets AddRecipe as
    /// its confirm callback.
    /// </summary>
    private void RecipeRowSelected(RecipeServingsAmountViewItem recipeServingsAmount)
    {
        var newServingsAmount = new RecipeServingsAmountViewItem(recipeServingsAmount);
        var recipe = new RecipeViewItem(_myRecipes.First(r => r.Id == recipeServingsAmount.Id));
        var parameters = SearchAddRecipe.GetParameters(newServingsAmount, recipe, EventCallback.Factory.Create<RecipeServingsAmountViewItem>(this, AddRecipe));
        _pageStackService.PushPage<SearchAddRecipe>(parameters);
    }

    /// <summary>
    /// Shows the notification and re-renders before handing the recipe to the parent. Recipe adds
    /// are not written to the recent-food history.
    /// </summary>
    private async Task AddRecipe(RecipeServingsAmountViewItem recipeServingAmount)
    {
        await _notification.ShowMessage("Item Added", 1000);
        await InvokeAsync(StateHasChanged);
        await OnAddRecipe.InvokeAsync(recipeServingAmount);
    }

    /// <summary>
    /// Passes a new FoodViewItem built from the row's item, not the row's item itself, to the add
    /// page.
    /// </summary>
    private void HistoryRowSelected(FoodViewItem recent)
    {

        OpenFoodAddWindow(new FoodViewItem(recent));

    }

    /// <summary>
    /// Every path that lets the user adjust a serving before adding goes through here, and the add
    /// page reports back through AddFood.
    /// </summary>
    private void OpenFoodAddWindow(FoodViewItem food)
    {
        var parameters = SearchAddFood.GetParameters(food, EventCallback.Factory.Create<FoodViewItem>(this, AddFood));
        _pageStackService.PushPage<SearchAddFood>(parameters);
    }

    /// <summary>
    /// Records the food in the history (with click effect and notification) before passing it to
    /// the parent, in the same order as the quick-add paths.
    /// </summary>
    private async Task AddFood(FoodViewItem food)
    {
        await SaveRecentFoodToCache(food);
        await OnAddFood.InvokeAsync(food);
    }

    /// <summary>
    /// Fetches the full common food by name, then selects the measure whose unit matches the unit
    /// shown in the search row.
    /// </summary>
    private async Task CommonRowSelected(TypeAheadCommon common)
    {
        var food = await _nutritionixService.GetCommonAsync(common.FoodName);

        var measure = food.FoodMeasures?.FirstOrDefault(m => m.UnitName == common.ServingUnit);


        // With a match, the serving shown on the add page becomes that measure's unit, amount and
        // multiplier. For example, a row showing "cup" turns the item into its cup measure.
        // Without a match the returned defaults stay.
        if (measure is not null)
        {
            food.UnitName = measure.UnitName;
            food.UnitAmount = measure.Amount;
            food.Multiplier = measure.Multiplier;
        }

        OpenFoodAddWindow(food);
    }

    /// <summary>
    /// Branded items are fetched by NixItemId and opened with the serving the service returns;
    /// there is no measure matching here.
    /// </summary>
    private async Task BrandedRowSelected(TypeAheadBranded branded)
    {
        var item = await _nutritionixService.GetBrandedAsync(branded.NixItemId);

        OpenFoodAddWindow(item);
    }

    /// <summary>
    /// Filters at once instead of through the timer, so the lists reset without the 300 ms delay.
    /// </summary>
    private async Task ClearSearchAsync()
    {
        searchText = string.Empty;
        await FilterResultsAsync();
    }

    /// <summary>
    /// Debounce: each keyup disposes the pending timer and starts a new one that fires once after
    /// 300 ms (a period of -1 means no repeat). Typing "egg" quickly leaves only the last timer
    /// alive, so one search runs.
    /// </summary>
    private void FilterResults()
    {

        if (timer != null)
            timer.Dispose();

        timer = new System.Threading.Timer(FilterResultsTimerAsync!, null, 300, -1);

    }

    /// <summary>
    /// Runs on a timer thread, not the renderer's context, so the search runs through InvokeAsync
    /// and a failure goes to the error boundary like a handler's.
    /// </summary>
    private async void FilterResultsTimerAsync(Object source)
    {
        try
        {
            await InvokeAsync(FilterResultsAsync);
        }
        catch (Exception ex)
        {
            await DispatchExceptionAsync(ex);
        }
    }

    public void Dispose()
    {
        timer?.Dispose();
    }

    private async Task FilterResultsAsync()
    {
        // Null, empty and whitespace-only text all count as no search. The remote lists are
        // cleared, which brings back the History section, and the local lists are restored
        // unfiltered without calling the service.
        if ((searchText?.Trim().Length ?? 0) == 0)
        {
            commonFoodSearchResults = Array.Empty<TypeAheadCommon>();
            brandedFoodSearchResults = Array.Empty<TypeAheadBranded>();

            myFoodSearchResults =
                _myIngredients.OrderByDescending(f => f.Created).ToArray();

            myRecipesSearchResults =
                _myRecipes?.Select(r => new RecipeServingsAmountViewItem(r)).ToArray();



            await InvokeAsync(StateHasChanged);

            return;
        }

        // The query is the trimmed text, so "  apple " is sent as "apple". A null response, or a
        // null list within it, becomes an empty list. Results for text that has since changed are
        // dropped.
        var query = searchText?.Trim() ?? string.Empty;
        var results = await _nutritionixService.SearchAsync(new TypeAheadRequest() { Query = query });
        if (query != (searchText?.Trim() ?? string.Empty)) return;

        commonFoodSearchResults = results?.Common ?? Array.Empty<TypeAheadCommon>();
        brandedFoodSearchResults = results?.Branded ?? Array.Empty<TypeAheadBranded>();

        // Local matching uses the same case-insensitive substring rule as elsewhere. Until a tab
        // has loaded its collection, that collection is empty and so are these results.
        myFoodSearchResults =
                _myIngredients.Where(i => i.DisplayText.ToLower().Trim().Contains(searchText?.Trim().ToLower() ?? "")).OrderByDescending(f => f.Created).ToArray();

        myRecipesSearchResults =
                _myRecipes?.Select(r => new RecipeServingsAmountViewItem(r)).Where(r => r.Name.ToLower().Trim().Contains(searchText?.Trim().ToLower() ?? "")).ToArray();


        await InvokeAsync(StateHasChanged);
    }


    /// <summary>
    /// foodId is the branded NixItemId when isBranded is true and the common FoodName otherwise.
    /// Both lookups return a FoodViewItem whose FoodMeasures are searched for the row's unit.
    /// </summary>
    private async Task QuickAddFood(string foodId, string unitOfMeasure, bool isBranded)
    {
        FoodMeasure? measure;

        //get item
        FoodViewItem foodItem;
        if (isBranded)
        {
            //gets branded by Id passed in
            foodItem = await _nutritionixService.GetBrandedAsync(foodId);
        }
        else
        {
            //gets common by Name
            foodItem = await _nutritionixService.GetCommonAsync(foodId);
        }
        //get measure
        measure = foodItem.FoodMeasures?.FirstOrDefault(m => m.UnitName == unitOfMeasure);

        //No matching measure for a common item, don't add.. just open
        if (measure is null && !isBranded)
        {
            OpenFoodAddWindow(foodItem);
            return;
        }

        //if a correct measure is received from api and matches
        if (measure is not null)
        {
            foodItem.UnitName = measure.UnitName;
            foodItem.UnitAmount = measure.Amount;
            foodItem.Multiplier = measure.Multiplier;
        }

        // The same history-then-parent order as the other add paths.
        await SaveRecentFoodToCache(foodItem);
        await OnAddFood.InvokeAsync(foodItem);
    }

    private async Task QuickAddHistoryOrMyFood(FoodViewItem food)
    {
        await SaveRecentFoodToCache(food);
        await OnAddFood.InvokeAsync(food);
    }

    /// <summary>
    /// Plays the click effect and starts the notification without awaiting it, so it runs while the
    /// history write does. Awaiting both means the method finishes only when both are done; a
    /// failing history write is thrown here before the notification is awaited.
    /// </summary>
    private async Task SaveRecentFoodToCache(FoodViewItem food)
    {
        _mauiMessenger.ClickEffect();

        Task showMessage = _notification.ShowMessage("Item Added", 1000);

        await _recentFoodsService.AddFoodToHistory(food);

        await showMessage;
    }

    /// <summary>
    /// Unlike food adds, this neither plays the click effect nor writes to history. It notifies,
    /// hands the recipe to the parent, then re-renders.
    /// </summary>
    private async Task QuickAddMyRecipe(RecipeServingsAmountViewItem recipe)
    {
        await _notification.ShowMessage("Item Added", 1000);
        await OnAddRecipe.InvokeAsync(recipe);

        await InvokeAsync(StateHasChanged);

    }
    private async Task SearchBarcodeManually()
    {
        // Blank or whitespace text stops here with a prompt and no service call.
        if (string.IsNullOrWhiteSpace(barcodeManuallyText))
        {

            await _confirmationModal.OpenAsync("Please enter a code in the search box.");
            return;
        }


        var result = await _nutritionixService.GetByUPCAsync(barcodeManuallyText);

        // A null lookup result shows an error message instead of opening the add page.
        if (result is null)
        {
            await _confirmationModal.OpenAsync("There was an issue finding the upc code entered manually.");
            return;
        }

        OpenFoodAddWindow(result);
    }

    /// <summary>
    /// Switches to the lookup tab without reloading anything. Remote results and history stay as
    /// they were.
    /// </summary>
    private void LookupFoodsTabClicked()
    {
        barcodeManuallyText = null;

        lookupFoodsTabActive = true;
        recipeTabActive = false;
        myFoodsTabActive = false;

    }

    /// <summary>
    /// Switches to My Foods. On the first visit it renders the spinner before awaiting the load,
    /// then builds the results from the current search text. Later visits reuse the cached results
    /// untouched.
    /// </summary>
    private async Task MyFoodsTabClicked()
    {
        barcodeManuallyText = null;

        lookupFoodsTabActive = false;
        recipeTabActive = false;
        myFoodsTabActive = true;

        if (!_defaultIngredientsAreLoaded)
        {
            _ingredientsAreLoading = true;
            await InvokeAsync(StateHasChanged);
            await LoadDefaultIngredientsAsync();
            // Same rule as elsewhere: empty text keeps every food newest first, otherwise it keeps
            // the case-insensitive substring matches.
            myFoodSearchResults = (searchText?.Trim().Length ?? 0) == 0 ?

            _myIngredients.OrderByDescending(f => f.Created).ToArray() :

            _myIngredients.Where(i => i.DisplayText.ToLower().Trim().Contains(searchText?.Trim().ToLower() ?? "")).OrderByDescending(f => f.Created).ToArray();

            _ingredientsAreLoading = false;
        }
    }
    /// <summary>
    /// Switches to My Recipes, loading and filtering recipes only while the guard is clear. The
    /// first visit, or a visit after ArrivedFromNewRecipe, shows the spinner and builds the
    /// results; later visits keep the existing ones.
    /// </summary>
    private async Task RecipeTabClicked()
    {
        barcodeManuallyText = null;

        lookupFoodsTabActive = false;
        myFoodsTabActive = false;
        recipeTabActive = true;

        if (!_defaultRecipesAreLoaded)
        {
            _recipesAreLoading = true;
            await InvokeAsync(StateHasChanged);
            await LoadDefaultRecipesAsync();

            // Each recipe is wrapped in a RecipeServingsAmountViewItem and matched on its trimmed,
            // lowercased Name.
            myRecipesSearchResults =
                (searchText?.Trim().Length ?? 0) == 0 ?
                _myRecipes?.Select(r => new RecipeServingsAmountViewItem(r)).ToArray() :

                _myRecipes?.Select(r => new RecipeServingsAmountViewItem(r)).Where(r => r.Name.ToLower().Trim().Contains(searchText?.Trim().ToLower() ?? "")).ToArray();

            _recipesAreLoading = false;
        }

    }

    /// <summary>
    /// Starts the scanner with Scan as the callback for the code it reads. Every lookup and page
    /// push happens inside that callback.
    /// </summary>
    private async Task OpenBarcodePage()
    {
        Func<string?, Task> Scan = async (string upc) => {

            // An empty or whitespace code, such as a scan that returned nothing, is ignored
            // without any message.
            if (string.IsNullOrWhiteSpace(upc))
            {
                return;
            }

            FoodViewItem ingredient;
            // The loading modal stays open only for the lookup. It is closed on every path below
            // before a message is shown or the add page opens.
            try
            {
                await loadingModal.OpenAsync("Searching for barcode");

                ingredient = await _nutritionixService.GetByUPCAsync(upc);
            }
            catch (Exception)
            {
                await loadingModal.CloseAsync();
                await _confirmationModal.OpenAsync("The barcode scanned was not found in the food database.");

                // The callback can run outside the renderer's context, so the re-render goes
                // through InvokeAsync.
                await InvokeAsync(StateHasChanged);

                return;
            }

            if (ingredient is null)
            {
                await loadingModal.CloseAsync();
                await _confirmationModal.OpenAsync("The barcode scanned was not found in the food database.");

                await InvokeAsync(StateHasChanged);

                return;
            }

            await loadingModal.CloseAsync();
            OpenFoodAddWindow(ingredient);
        };

        await _mauiMessenger.StartupBarcodeScanningAsync(Scan);
    }

    /// <summary>
    /// Pops this page before invoking OnClose, so the parent's handler runs after the page stack
    /// has changed.
    /// </summary>
    private async Task CloseAsync()
    {
        _pageStackService.PopPage();
        await OnClose.InvokeAsync();
    }
}
