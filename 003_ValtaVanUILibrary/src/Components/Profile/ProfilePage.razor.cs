/*
 * Renders a user profile page by hand through a RenderTreeBuilder, showing either the signed-in
 * user's own profile or another user's read-only profile with a follow button. InitializeAsync
 * picks the mode by comparing the Username parameter with the authenticated user. It then loads
 * the names, picture URL, follower stats and the recipe and plan overview lists, and clears the
 * loading flags that BuildRenderTree and its Render helpers read. The selected tab lives in the
 * _activeTab string, which RenderTabs highlights and RenderOverview switches on. Clicks on the
 * portrait, stats, recipes and plans push other pages onto the page stack, passing callbacks that
 * write edits and deletions back into the cached lists and re-render the affected tab.
 */
using ValtaVan.UILibrary.Components.Profile.Recipe;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using ValtaVan.UILibrary.Authentication;
using ValtaVan.UILibrary.Components.Profile.Plan;
using ValtaVan.UILibrary.Components.UI.Header;
using ValtaVan.UILibrary.Components.UI.Dropdown;
using ValtaVan.Models.Extensions;
using ValtaVan.Models.FoodApi;
using ValtaVan.UILibrary.Models;
using ValtaVan.Models.User;
using Microsoft.AspNetCore.Components.Web;
using ValtaVan.UILibrary.Adapters;
using ValtaVan.UILibrary.Services.Interfaces;
using ValtaVan.UILibrary.Extensions;
using ValtaVan.UILibrary.Components.MainLayout;
using ValtaVan.Models.Recipe;
using System.Collections.Generic;
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace ValtaVan.UILibrary.Components.Profile;

/// <summary>
/// Access requires an authorized user, and InitializeAsync relies on the cascaded
/// AuthenticationState to find out who is viewing.
/// </summary>
[Authorize]
public class ProfilePage : ComponentBase
{
    /// <summary>
    /// Inline style given to whichever of the four tab buttons matches _activeTab; the other
    /// buttons get an empty style.
    /// </summary>
    private const string ActiveTabStyle = "color: var(--main-text); border-bottom: 2px solid var(--main-text);";

    /// <summary>
    /// The own profile's recipe and plan lists come from this service, while another user's lists
    /// come from _stateService.
    /// </summary>
    [Inject] protected IValtaVanService SelviDorService { get; set; }
    [Inject] private IStateService _stateService { get; set; }
    /// <summary>
    /// All navigation in this component goes through this stack, either pushing a page with a
    /// parameter dictionary or popping back.
    /// </summary>
    [Inject] private IPageStackService _pageStackService { get; set; }
    [Inject] private MauiMessenger _mauiMessenger { get; set; }
    [Inject] private IGlobalUsersService _globalUserService { get; set; }
    [Inject] private IJSRuntime _jsRuntime { get; set; }
    /// <summary>
    /// Awaited once in InitializeAsync, where its user claims are converted into _authInfo.
    /// </summary>
    [CascadingParameter]
    private Task<AuthenticationState> AuthenticationState { get; set; }

    /// <summary>
    /// Parent layout whose ShowNav flag is turned on at initialization and again whenever a pushed
    /// editor, picture selector or creation page calls back.
    /// </summary>
    [CascadingParameter]
    public MainLayoutWeb WebLayout { get; set; }

    /// <summary>
    /// User whose profile is shown. When it differs from the signed-in user's name the page is
    /// read-only, and because the comparison is ordinal and case-sensitive, a differently cased
    /// name also counts as another user.
    /// </summary>
    [Parameter]
    public string Username { get; set; }

    /// <summary>
    /// The three tab flags choose the starting tab; InitializeAsync applies them in order, so later
    /// ones override earlier ones.
    /// </summary>
    [Parameter]
    public bool ShowSavedRecipeTab { get; set; }

    [Parameter]
    public bool ShowSavedPlansTab { get; set; }

    [Parameter]
    public bool ShowCreatedPlansTab { get; set; }
    
    /// <summary>
    /// Holds one of recipes, savedrecipes, plans or savedplans. RerenderTab briefly sets it to an
    /// empty string, which matches no overview branch.
    /// </summary>
    private string _activeTab = "recipes";
    private string _username = string.Empty;
    private string _fullName = string.Empty;

    /// <summary>
    /// Set by the img onerror handler; it switches the portrait to a placeholder icon until a new
    /// picture is chosen.
    /// </summary>
    private bool _profilePicFailedToLoad = false;
    private string _profilePicUrl = string.Empty;
    /// <summary>
    /// True when the read-only user lookup returns null; the page then shows only the header, the
    /// portrait and a removal notice.
    /// </summary>
    private bool _profileIsDeleted = false;

    private ProfileStats _profileStats;
    /// <summary>
    /// Guards Follow against repeated clicks while a follow or unfollow request runs, and swaps the
    /// button for a spinner meanwhile.
    /// </summary>
    private bool _followButtonLoading = false;

    private bool _profilePicLoading = true;

    /// <summary>
    /// _topLoading covers the follower stats and the follow control, and _bottomLoading covers the
    /// tab contents; both are cleared together at the end of InitializeAsync.
    /// </summary>
    private bool _topLoading = true;
    private bool _bottomLoading = true;
    private int _followerCount = 0;
    private int _followingCount = 0;
    private bool _isFollowing = false;

    private string _searchPageTerm = string.Empty;

    private ValtaVanUser _authInfo;
    /// <summary>
    /// When true the loading spinner keeps its place in the layout but is invisible.
    /// </summary>
    protected bool _hideLoader = false;
    /// <summary>
    /// True when viewing another user's profile; it hides the create menu and the portrait upload
    /// button and shows the back header and the follow control instead.
    /// </summary>
    private bool _isReadOnlyMode;


    /// <summary>
    /// Created and saved recipes are split once from one list by IsFavorited, while plans stay in a
    /// single list and are split on each render.
    /// </summary>
    private List<RecipeOverviewViewItem> _createdRecipes;
    private List<RecipeOverviewViewItem> _savedRecipes;
    private List<PlanOverviewViewItem> _dayPlans;

    /// <summary>
    /// Builds the page manually, and each sequence number is a fixed literal at its call site,
    /// which Blazor's diffing needs to match elements between renders. A deleted profile stops
    /// after the info block, so tabs and overview are never built and the still-true _bottomLoading
    /// has no visible effect.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_isReadOnlyMode)
        {
            builder.OpenComponent<NavBackHeader>(0);
            builder.AddAttribute(1, "Title", _username);
            builder.AddAttribute(2, "OnBack", EventCallback.Factory.Create(this, NavigateBackwards));
            builder.CloseComponent();
        }
        else
        {
            RenderOwnHeader(builder);
        }

        RenderInfo(builder);

        if (_profileIsDeleted)
        {
            builder.AddMarkupContent(100, "<div style=\"text-align: center;\">This profile has been removed.</div>");
            return;
        }

        RenderTabs(builder);
        RenderOverview(builder);
    }

    /// <summary>
    /// Own-profile header: the username, a plus dropdown offering a new recipe or a new template,
    /// and a settings gear.
    /// </summary>
    private void RenderOwnHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "header");
        if (_fullName != null)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "header__username");
            builder.AddContent(7, _username);
            builder.CloseElement();
        }

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "header__buttons");

        builder.OpenComponent<DropdownMenu>(10);
        builder.AddAttribute(11, "DropdownStyle", "width: 200px;");
        builder.AddAttribute(12, "ButtonContent", (RenderFragment)(buttonBuilder =>
            buttonBuilder.AddMarkupContent(13, "<button class=\"header__plus\"><span class=\"fas fa-plus\"></span></button>")));
        builder.AddAttribute(14, "MenuItemsContent", (RenderFragment)(menuBuilder =>
        {
            menuBuilder.OpenComponent<DropdownMenuItem>(15);
            menuBuilder.AddAttribute(16, "OnClick", EventCallback.Factory.Create(this, NavigateToCreateNewRecipe));
            menuBuilder.AddAttribute(17, "ChildContent", (RenderFragment)(itemBuilder =>
                itemBuilder.AddMarkupContent(18, "Add recipe<span class=\"fas fa-bowl-rice fa-lg\"></span>")));
            menuBuilder.CloseComponent();

            menuBuilder.OpenComponent<DropdownMenuItem>(19);
            // Add template opens the same plan editor used for existing plans, with Guid.Empty as
            // the id.
            menuBuilder.AddAttribute(20, "OnClick", EventCallback.Factory.Create(this, () => RedirectToEditPlan(Guid.Empty.ToString())));
            menuBuilder.AddAttribute(21, "ChildContent", (RenderFragment)(itemBuilder =>
                itemBuilder.AddMarkupContent(22, "Add template<span class=\"fas fa-scale-balanced fa-lg\"></span>")));
            menuBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenElement(23, "button");
        builder.AddAttribute(24, "class", "header__buttons-gear");
        // Settings is pushed with no parameters.
        builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToSettings));
        builder.AddMarkupContent(26, "<span class=\"fas fa-gear fa-lg\"></span>");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Portrait, full name, follower counts and, for another user's profile, the follow control.
    /// </summary>
    private void RenderInfo(RenderTreeBuilder builder)
    {
        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "info");

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "info__portrait");
        // While the picture URL is not yet set, the portrait area is filled with the primary color
        // and has no content.
        builder.AddAttribute(34, "style", _profilePicLoading ? "background-color: var(--primary);" : "");
        if (!_profilePicLoading)
        {
            // Placeholder icon shown after a load failure; clicking it still calls
            // ShowImageSelector, which does nothing in read-only mode.
            if (_profilePicFailedToLoad)
            {
                builder.OpenElement(35, "div");
                builder.AddAttribute(36, "class", "info__portrait-none");
                builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowImageSelector));
                builder.AddMarkupContent(38, "<span class=\"fas fa-user fa-8x\"></span>");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(39, "img");
                builder.AddAttribute(40, "class", "info__portrait-selected");
                builder.AddAttribute(41, "src", _profilePicUrl);
                builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowImageSelector));
                // If the browser fails to load the URL, the flag flips and the event callback's
                // re-render replaces the img with the placeholder.
                builder.AddAttribute(43, "onerror", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.ErrorEventArgs>(this, () => { _profilePicFailedToLoad = true; }));
                builder.CloseElement();
            }
        }
        builder.CloseElement();

        // The upload button appears only on one's own profile.
        if (!_isReadOnlyMode)
        {
            builder.OpenElement(44, "button");
            builder.AddAttribute(45, "class", "info__add-portrait-button");
            builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowImageSelector));
            builder.AddMarkupContent(47, "<span class=\"fas fa-plus\"></span>");
            builder.CloseElement();
        }

        if (!_profileIsDeleted)
        {
            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "info__fullname");
            builder.AddContent(50, _fullName);
            builder.CloseElement();

            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "info__stats");

            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "info__stats-item");
            builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavToFollowers));
            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "info__stats-item-number");
            // Shows "--" until InitializeAsync clears _topLoading, so a real count of 0 is never
            // mistaken for loading.
            builder.AddContent(58, _topLoading ? "--" : _followerCount);
            builder.CloseElement();
            builder.AddMarkupContent(59, "<div class=\"info__stats-item-description\">Followers</div>");
            builder.CloseElement();

            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "info__stats-item");
            builder.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavToFollowing));
            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "info__stats-item-number");
            builder.AddContent(65, _topLoading ? "--" : _followingCount);
            builder.CloseElement();
            builder.AddMarkupContent(66, "<div class=\"info__stats-item-description\">Following</div>");
            builder.CloseElement();

            builder.CloseElement();
        }

        // Three states: Loading text during initialization, a spinner while Follow awaits the
        // service, otherwise a button labelled by the current follow state. All three call Follow
        // on click, and its guard makes clicks in the first two states do nothing.
        if (_isReadOnlyMode)
        {
            if (_topLoading)
            {
                builder.OpenElement(67, "div");
                builder.AddAttribute(68, "class", "follow-button-loading");
                builder.AddAttribute(69, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Follow));
                builder.AddMarkupContent(70, "<div style=\"font-style:italic\">Loading...</div>");
                builder.CloseElement();
            }
            else if (_followButtonLoading)
            {
                builder.OpenElement(71, "div");
                builder.AddAttribute(72, "class", "follow-button-loading");
                builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Follow));
                builder.AddMarkupContent(74, "<div class=\"spinner-border\" style=\"height: 22px; width: 22px; border-width: 2px;\" role=\"status\"></div>");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(75, "button");
                builder.AddAttribute(76, "class", "follow-button");
                builder.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Follow));
                builder.AddContent(78, _isFollowing ? "Following" : "Follow");
                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Two groups, recipes and templates, each with Created and Saved buttons; the button whose tab
    /// name equals _activeTab gets ActiveTabStyle.
    /// </summary>
    private void RenderTabs(RenderTreeBuilder builder)
    {
        builder.OpenElement(101, "div");
        builder.AddAttribute(102, "class", "sticky-header");

        builder.OpenElement(103, "div");
        builder.AddAttribute(104, "class", "sticky-header__item");
        // The markup string contains a literal line break and indentation, which render as
        // whitespace between the two inner divs.
        builder.AddMarkupContent(105, "<div style=\"display: flex; align-items: center; margin-bottom: 5px;\"><div class=\"sticky-header__item-name\">Recipes</div>\r\n                <div class=\"sticky-header__item-icon\"><span class=\"fas fa-bowl-rice fa-lg\"></span></div></div>");
        builder.OpenElement(106, "div");
        builder.AddAttribute(107, "style", "display: flex; align-items: center; width: 100%;");
        builder.OpenElement(108, "div");
        builder.AddAttribute(109, "class", "sticky-button");
        builder.AddAttribute(110, "style", _activeTab == "recipes" ? ActiveTabStyle : "");
        builder.AddAttribute(111, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SelectRecipes));
        builder.AddContent(112, "Created");
        builder.CloseElement();
        builder.OpenElement(113, "div");
        builder.AddAttribute(114, "class", "sticky-button");
        builder.AddAttribute(115, "style", _activeTab == "savedrecipes" ? ActiveTabStyle : "");
        builder.AddAttribute(116, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SelectSavedRecipes));
        builder.AddContent(117, "Saved");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(118, "div");
        builder.AddAttribute(119, "class", "sticky-header__item");
        builder.AddMarkupContent(120, "<div style=\"display: flex; align-items: center; margin-bottom: 5px;\"><div class=\"sticky-header__item-name\">Templates</div>\r\n                <div class=\"sticky-header__item-icon\"><span class=\"fas fa-scale-unbalanced-flip fa-lg\"></span></div></div>");
        builder.OpenElement(121, "div");
        builder.AddAttribute(122, "style", "display: flex; align-items: center; width: 100%;");
        builder.OpenElement(123, "div");
        builder.AddAttribute(124, "class", "sticky-button");
        builder.AddAttribute(125, "style", _activeTab == "plans" ? ActiveTabStyle : "");
        builder.AddAttribute(126, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SelectPlans));
        builder.AddContent(127, "Created");
        builder.CloseElement();
        builder.OpenElement(128, "div");
        builder.AddAttribute(129, "class", "sticky-button");
        builder.AddAttribute(130, "style", _activeTab == "savedplans" ? ActiveTabStyle : "");
        builder.AddAttribute(131, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SelectSavedPlans));
        builder.AddContent(132, "Saved");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Shows the spinner until loading ends, then the list for _activeTab; an empty or unknown tab
    /// name leaves the overview div empty.
    /// </summary>
    private void RenderOverview(RenderTreeBuilder builder)
    {
        builder.OpenElement(140, "div");
        builder.AddAttribute(141, "class", "overview");

        if (_bottomLoading)
        {
            builder.OpenElement(142, "div");
            builder.AddAttribute(143, "class", "loader");
            builder.AddAttribute(144, "style", _hideLoader ? "visibility: hidden;" : "");
            builder.AddMarkupContent(145, "<div class=\"spinner-border\" role=\"status\"></div>");
            builder.CloseElement();
        }
        else if (_activeTab == "recipes")
        {
            RenderRecipes(builder, _createdRecipes, "No recipes have been created");
        }
        else if (_activeTab == "savedrecipes")
        {
            RenderRecipes(builder, _savedRecipes, "No recipes have been saved");
        }
        else if (_activeTab == "plans")
        {
            // Created plans are the ones not favorited and saved plans the favorited ones,
            // filtered again from _dayPlans on every render.
            RenderPlans(builder, _dayPlans.Where(p => !p.IsFavorited).ToArray(), "No plans have been created");
        }
        else if (_activeTab == "savedplans")
        {
            RenderPlans(builder, _dayPlans.Where(p => p.IsFavorited).ToArray(), "No plans have been saved");
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Writes an empty-state message when there are no recipes, then one RecipePhotoDisplay per
    /// recipe.
    /// </summary>
    private void RenderRecipes(RenderTreeBuilder builder, List<RecipeOverviewViewItem> recipes, string emptyText)
    {
        if (recipes.Count == 0)
        {
            builder.AddMarkupContent(150, $"<div class=\"no-items\">{emptyText}</div>");
        }

        foreach (var recipe in recipes)
        {
            builder.OpenComponent<RecipePhotoDisplay>(151);
            // The lambda captures this iteration's recipe, because foreach gives a fresh variable
            // on each pass, so each tile opens its own recipe.
            builder.AddAttribute(152, "OnSelected", EventCallback.Factory.Create(this, () => NavigateToEditRecipePage(recipe.Id)));
            builder.AddAttribute(153, "RecipeName", recipe.Name);
            builder.AddAttribute(154, "RecipeId", recipe.Id);
            // Nutrient values are looked up in the recipe's NutrientLookUp and passed through
            // GetValueOrDefault; this method passes 0 as GetValue's third argument, while
            // RenderPlans passes null.
            builder.AddAttribute(155, "Calories", NutrientExtensions.GetValue(recipe.NutrientLookUp, NutrientType.Calories, 0).GetValueOrDefault());
            builder.AddAttribute(156, "Protein", NutrientExtensions.GetValue(recipe.NutrientLookUp, NutrientType.Protein, 0).GetValueOrDefault());
            builder.AddAttribute(157, "Carbs", NutrientExtensions.GetValue(recipe.NutrientLookUp, NutrientType.Carbohydrates, 0).GetValueOrDefault());
            builder.AddAttribute(158, "Fat", NutrientExtensions.GetValue(recipe.NutrientLookUp, NutrientType.Fat, 0).GetValueOrDefault());
            builder.CloseComponent();
        }

        // An odd count gets one empty filler tile so the number of cells is always even; for
        // example 3 recipes produce 4 cells. Zero is even, so the empty state adds no filler.
        if (recipes.Count % 2 != 0)
        {
            builder.AddMarkupContent(159, "<div class=\"recipe-empty\"></div>");
        }
    }

    /// <summary>
    /// Same empty-state pattern as RenderRecipes, but without the odd-count filler.
    /// </summary>
    private void RenderPlans(RenderTreeBuilder builder, PlanOverviewViewItem[] plans, string emptyText)
    {
        if (plans.Length == 0)
        {
            builder.AddMarkupContent(160, $"<div class=\"no-items\">{emptyText}</div>");
        }

        foreach (var plan in plans)
        {
            builder.OpenComponent<UIPlanOverviewItem>(161);
            builder.AddAttribute(162, "Title", plan.Name);
            builder.AddAttribute(163, "Calories", NutrientExtensions.GetValue(plan.NutrientLookUp, NutrientType.Calories, null).GetValueOrDefault());
            builder.AddAttribute(164, "Protein", NutrientExtensions.GetValue(plan.NutrientLookUp, NutrientType.Protein, null).GetValueOrDefault());
            builder.AddAttribute(165, "Carbs", NutrientExtensions.GetValue(plan.NutrientLookUp, NutrientType.Carbohydrates, null).GetValueOrDefault());
            builder.AddAttribute(166, "Fat", NutrientExtensions.GetValue(plan.NutrientLookUp, NutrientType.Fat, null).GetValueOrDefault());
            // The edit click opens EditDayMealPlan for this plan's id through RedirectToEditPlan.
            builder.AddAttribute(167, "OnClickEdit", EventCallback.Factory.Create(this, () => RedirectToEditPlan(plan.Id)));
            builder.CloseComponent();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        await InitializeAsync();
    }

    /// <summary>
    /// Loads everything the page shows and clears both loading flags at the end, except for a
    /// removed profile, which returns early.
    /// </summary>
    public async Task InitializeAsync()
    {
        _authInfo = (await AuthenticationState).User.Claims.ToUser();
        // Read-only mode is fixed here from the signed-in user's claims and is not recomputed
        // later.
        _isReadOnlyMode = this.Username != _authInfo.Username;

        WebLayout.ShowNav = true;
        // Later flags overwrite earlier ones: if both ShowSavedRecipeTab and ShowCreatedPlansTab
        // are true, the page opens on plans. With no flag set, the default recipes tab stays.
        if (ShowSavedRecipeTab)
        {
            _activeTab = "savedrecipes";
        }

        if (ShowSavedPlansTab)
        {
            _activeTab = "savedplans";
        }
        if (ShowCreatedPlansTab)
        {
            _activeTab = "plans";
        }

        // Names are title-cased with the current culture, so "first last" becomes "First Last";
        // .NET leaves words written fully in capitals unchanged.
        TextInfo myTI = CultureInfo.CurrentCulture.TextInfo;

        Task<ProfileStats> profileStatsTask;

        if (_isReadOnlyMode)
        {
            // The stats request starts before the user lookup and is awaited later, so both run at
            // the same time. Awaiting the same task again reuses its result without a new request.
            profileStatsTask = _stateService.GetProfileStatsAsync(_jsRuntime, _authInfo, Username);

            _username = Username;
            UserResult user = await _globalUserService.GetUserAsync(Username);
            // A null user is treated as a removed profile: only the follow state is kept, the top
            // area stops loading and the method returns before any lists are loaded.
            if (user == null)
            {
                _profileIsDeleted = true;
                _isFollowing = (await profileStatsTask).IsFollowing;
                _topLoading = false;
                _profilePicLoading = false;
                return;
            }

            _fullName = myTI.ToTitleCase(user.FullName);

            _profilePicUrl = _username.ToImageUrl();
            _profilePicLoading = false;

            var profileItems = await _stateService.GetProfileItemsAsync(Username);

            // Sorting newest first before the split keeps both recipe lists in descending
            // PublishDate order.
            var recipes = profileItems.RecipeOverviewItems.Select(i => new RecipeOverviewViewItem(i)).OrderByDescending(r => r.PublishDate).ToList();
            _createdRecipes = recipes.Where(r => !r.IsFavorited).ToList();
            _savedRecipes = recipes.Where(r => r.IsFavorited).ToList();
            _dayPlans = profileItems.PlanOverviewItems.Select(i => new PlanOverviewViewItem(i)).OrderByDescending(r => r.PublishDate).ToList();

            _followerCount = (await profileStatsTask).FollowerCount;
            _followingCount = (await profileStatsTask).FollowingCount;
            _isFollowing = (await profileStatsTask).IsFollowing;
        }
        else
        {
            // For the own profile, the name comes from the claims, the lists come from the
            // injected IValtaVanService, and the stats call gets null for the username.
            _username = _authInfo.Username;
            _fullName = myTI.ToTitleCase(_authInfo.FullName);
            _profilePicUrl = _username.ToImageUrl();
            _profilePicLoading = false;
            profileStatsTask = _stateService.GetProfileStatsAsync(_jsRuntime, _authInfo, null);

            var recipes = (await SelviDorService.GetOverviewRecipes()).Select(i => new RecipeOverviewViewItem(i)).OrderByDescending(r => r.PublishDate).ToList();
            _createdRecipes = recipes.Where(r => !r.IsFavorited).ToList();
            _savedRecipes = recipes.Where(r => r.IsFavorited).ToList();
            var dayPlans = await SelviDorService.GetOverviewPlans();
            _dayPlans = dayPlans.Select(i => new PlanOverviewViewItem(i)).OrderByDescending(r => r.PublishDate).ToList();
            // _isFollowing is not read here, since the follow control is shown only in read-only
            // mode.
            _followerCount = (await profileStatsTask).FollowerCount;
            _followingCount = (await profileStatsTask).FollowingCount;
        }

        _topLoading = false;
        _bottomLoading = false;
    }

    /// <summary>
    /// Builds the parameter dictionary that other pages pass to PushPage; the keys use nameof so
    /// they match the [Parameter] property names. For example, GetParameters(name,
    /// showSavedPlansTab: true) opens the page on the saved templates tab.
    /// </summary>
    public static Dictionary<string, object> GetParameters(
        string username,
        bool showSavedRecipeTab = false,
        bool showSavedPlansTab = false,
        bool showCreatedPlansTab = false)
    {
        return new Dictionary<string, object>
        {
            { nameof(Username), username },
            { nameof(ShowSavedRecipeTab), showSavedRecipeTab },
            { nameof(ShowSavedPlansTab), showSavedPlansTab },
            { nameof(ShowCreatedPlansTab), showCreatedPlansTab },
        };
    }

    /// <summary>
    /// Toggles the follow state for the shown user and returns at once while initial data loads or
    /// a request is in flight. The follow flag and the follower count are then updated locally by
    /// one, so 10 followers become 11 after following, without refetching the stats.
    /// </summary>
    private async Task Follow()
    {
        if (_topLoading || _followButtonLoading)
        {
            return;
        }

        _followButtonLoading = true;
        // Forces a render now so the spinner appears while the service call is awaited.
        await InvokeAsync(StateHasChanged);

        if (_isFollowing)
        {
            await _stateService.UnfollowUserAsync(_authInfo.Username, _username);
            _isFollowing = false;
            _followerCount--;
        }
        else
        {
            await _stateService.FollowUserAsync(_authInfo.Username, _username);
            _isFollowing = true;
            _followerCount++;
        }

        _followButtonLoading = false;
    }
	
    /// <summary>
    /// Opens PictureSelector with CloseImageSelector as its result callback. It is ignored on
    /// another user's profile, so clicking the portrait there does nothing.
    /// </summary>
    private void ShowImageSelector()
    {
        if (_isReadOnlyMode)
        {
            return;
        }

        var paramaters = PictureSelector.GetParameters(
            EventCallback.Factory.Create<ImageInfo>(this, CloseImageSelector),
            true,
            false,
            null,
            true,
            Username);

        _pageStackService.PushPage<PictureSelector>(paramaters);
    }

    /// <summary>
    /// Turns the layout nav back on. When an image comes back, it clears the failure flag so the
    /// img is rendered again with the new blob URL; with null the current picture stays.
    /// </summary>
    private void CloseImageSelector(ImageInfo imageInfo)
    {
        WebLayout.ShowNav = true;
        if (imageInfo != null)
        {
            _profilePicFailedToLoad = false;
            _profilePicUrl = imageInfo.BlobUrl;
        }
    }

    private void NavigateBackwards()
        => _pageStackService.PopPage();

    private void NavigateToSettings()
    {
        _pageStackService.PushPage<SettingsPage>(null);
    }

    /// <summary>
    /// Both follower pages are keyed by the Username parameter; the boolean selects following
    /// (true) or followers (false).
    /// </summary>
    private void NavToFollowing()
    {
        var parameters = FollowersFollowingPage.GetParameters(Username, true);
        _pageStackService.PushPage<FollowersFollowingPage>(parameters);
    }

    private void NavToFollowers()
    {
        var parameters = FollowersFollowingPage.GetParameters(Username, false);
        _pageStackService.PushPage<FollowersFollowingPage>(parameters);
    }

    /// <summary>
    /// The editor receives close, change and delete callbacks, which update the cached lists
    /// through the handlers below.
    /// </summary>
    private void NavigateToEditRecipePage(string id)
    {
        var param = EditRecipe.GetParameters(Username, id, EventCallback.Factory.Create(this, OnClose), EventCallback.Factory.Create<RecipeViewItem>(this, OnChange), EventCallback.Factory.Create<string>(this, OnDeleteRecipe));
        _pageStackService.PushPage<EditRecipe>(param);
    }

    private void RedirectToEditPlan(string id)
    {
        var param = EditDayMealPlan.GetParameters(Username, id, EventCallback.Factory.Create(this, OnClose), EventCallback.Factory.Create<DayMealPlanViewItem>(this, OnChange), EventCallback.Factory.Create<string>(this, OnDeletePlan));
        _pageStackService.PushPage<EditDayMealPlan>(param);
    }

    private void OnClose()
    {
        WebLayout.ShowNav = true;
    }

    /// <summary>
    /// Replaces the edited recipe in place in each of the two lists that contains it and re-renders
    /// the matching tab, which also switches the view to that tab. An id found in neither list
    /// changes nothing.
    /// </summary>
    private async Task OnChange(RecipeViewItem changedRecipe)
    {
        var createdRecipe = _createdRecipes.FirstOrDefault(cr => cr.Id == changedRecipe.Id);
        if (createdRecipe != null)
        {
            var index = _createdRecipes.IndexOf(createdRecipe);
            _createdRecipes[index] = changedRecipe.ToOverviewItem();
            await RerenderTab("recipes");
        }

        var savedRecipe = _savedRecipes.FirstOrDefault(cr => cr.Id == changedRecipe.Id);
        if (savedRecipe != null)
        {
            var index = _savedRecipes.IndexOf(savedRecipe);
            _savedRecipes[index] = changedRecipe.ToOverviewItem();
            await RerenderTab("savedrecipes");
        }
    }

    /// <summary>
    /// Finds the plan among the non-favorited, then the favorited entries, but uses its index in
    /// the full _dayPlans list, since both views are filtered from that one list.
    /// </summary>
    private async Task OnChange(DayMealPlanViewItem changedPlan)
    {
        var createdPlan = _dayPlans.Where(p => !p.IsFavorited).FirstOrDefault(cp => cp.Id == changedPlan.Id);
        if (createdPlan != null)
        {
            var index = _dayPlans.IndexOf(createdPlan);
            _dayPlans[index] = changedPlan.ToOverviewItem();
            await RerenderTab("plans");
        }

        var savedPlan = _dayPlans.Where(p => p.IsFavorited).FirstOrDefault(cr => cr.Id == changedPlan.Id);
        if (savedPlan != null)
        {
            var index = _dayPlans.IndexOf(savedPlan);
            _dayPlans[index] = changedPlan.ToOverviewItem();
            await RerenderTab("savedplans");
        }
    }

    /// <summary>
    /// Removes the deleted recipe from each list that holds it and switches to that list's tab.
    /// </summary>
    private async Task OnDeleteRecipe(string id)
    {
        var createdRecipe = _createdRecipes.FirstOrDefault(cr => cr.Id == id);
        if (createdRecipe != null)
        {
            _createdRecipes.Remove(createdRecipe);
            await RerenderTab("recipes");
        }

        var savedRecipe = _savedRecipes.FirstOrDefault(cr => cr.Id == id);
        if (savedRecipe != null)
        {
            _savedRecipes.Remove(savedRecipe);
            await RerenderTab("savedrecipes");
        }
    }

    /// <summary>
    /// Removes the plan from _dayPlans, looking first among created and then among saved entries,
    /// and switches to the matching tab.
    /// </summary>
    private async Task OnDeletePlan(string id)
    {
        var createdPlan = _dayPlans.Where(p => !p.IsFavorited).FirstOrDefault(cp => cp.Id == id);
        if (createdPlan != null)
        {
            _dayPlans.Remove(createdPlan);
            await RerenderTab("plans");
        }

        var savedPlan = _dayPlans.Where(p => p.IsFavorited).FirstOrDefault(cr => cr.Id == id);
        if (savedPlan != null)
        {
            _dayPlans.Remove(savedPlan);
            await RerenderTab("savedplans");
        }
    }

    /// <summary>
    /// Clears _activeTab so no overview branch matches, then waits 10 ms, which leaves time for a
    /// render with an empty overview. It then restores the tab and renders again, so the list is
    /// rebuilt in an empty container rather than diffed against the previous tiles. It also makes
    /// tabName the visible tab.
    /// </summary>
    private async Task RerenderTab(string tabName)
    {
        _activeTab = "";
        await Task.Delay(10);
        _activeTab = tabName;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Starts recipe creation with OnClose as its close callback, so the nav is shown again when it
    /// ends.
    /// </summary>
    private void NavigateToCreateNewRecipe()
    {
        var parameters = NewRecipeStep1.GetParameters(EventCallback.Factory.Create<bool>(this, OnClose), false);
        _pageStackService.PushPage<NewRecipeStep1>(parameters);
    }

    /// <summary>
    /// The tab selectors only change _activeTab; the click's event callback triggers the re-render.
    /// </summary>
    private void SelectRecipes()
    {
        _activeTab = "recipes";
    }

    private void SelectSavedRecipes()
    {
        _activeTab = "savedrecipes";
    }

    private void SelectPlans()
    {
        _activeTab = "plans";
    }
    private void SelectSavedPlans()
    {
        _activeTab = "savedplans";
    }
}
