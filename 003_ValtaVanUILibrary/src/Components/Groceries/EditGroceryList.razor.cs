/*
 * Shows one grocery list, fetched by Id when the component initializes, and lets the user rename
 * it, add items by hand, from a recipe or from logged days, cross items off, delete them and share
 * the list with followed users. The render tree is built by hand: the main view, the rename panel,
 * the item modal, the friend panel and a notification pane all stay in the tree, and panels are
 * switched by toggling display:none. Each change to items, name or crossed state writes the whole
 * _groceryList back through _grocerySyncService.SaveAsync. The recipe and day selectors are pushed
 * onto the page stack, and their callbacks regenerate the items, save, and pop that page. Adding
 * and editing both go through GroceryItemModal, and _newGroceryItem tells OnSaveGroceryItem which
 * of the two is under way.
 */
using ValtaVan.Models.GroceryList;
using ValtaVan.UILibrary.Authentication;
using ValtaVan.UILibrary.Components.LogFood;
using ValtaVan.UILibrary.Components.MainLayout;
using ValtaVan.UILibrary.Components.UI.Header;
using ValtaVan.UILibrary.Services.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using ValtaVan.UILibrary.Adapters;
using ValtaVan.UILibrary.Models;
using ValtaVan.UILibrary.Extensions;
using ValtaVan.UILibrary.Components.UI;

namespace ValtaVan.UILibrary.Components.Groceries;
[Authorize]
public class EditGroceryList : ComponentBase
{
    /// <summary>
    /// The scope attribute added to every element is also written literally inside the markup
    /// strings below, so changing this value alone leaves those elements unstyled.
    /// </summary>
    private const string CssScope = "b-zq1avckvnf";

    [CascadingParameter] private MainLayoutWeb MainLayout { get; set; }
    [CascadingParameter] private Task<AuthenticationState> AuthenticationState { get; set; }
    [Parameter] public string Id { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }
    [Inject] private IValtaVanService _valtavanService { get; set; }
    [Inject] private IGetStreamService _getStreamService { get; set; }
    [Inject] private IPageStackService _pageStackService { get; set; }
    [Inject] private IJSRuntime _jsRuntime { get; set; }
    [Inject] private IGrocerySyncService _grocerySyncService { get; set; }
    [Inject] private MauiMessenger _mauiMessenger { get; set; }
    [Inject] private IFoodLoggerService _foodLoggerService { get; set; }
    [Inject] private IGroceryListPresenter _groceryListPresenter { get; set; }

    /// <summary>
    /// Maps an item Id to its row element. Entries are filled by the capture in RenderGroceryItem
    /// and overwritten on re-render, and Delete walks every entry.
    /// </summary>
    private IDictionary<string, ElementReference> _refs = new Dictionary<string, ElementReference>();
    /// <summary>
    /// Null means the rename panel shows no error banner. OpenEditNameModal clears it, and
    /// SubmitEditNameAsync sets it on a blank name.
    /// </summary>
    private string editNameModalErrorMessage;
    /// <summary>
    /// When false, items whose Selected is true are left out of the rendered list.
    /// </summary>
    private bool _showCrossedItems = true;
    private string editName;
    private GroceryList _groceryList;
    /// <summary>
    /// Non-null only while the modal is adding a new item. EditGroceryItemAsync sets it to null, so
    /// OnSaveGroceryItem appends only in the add case.
    /// </summary>
    private GroceryItem _newGroceryItem;
    protected bool _showEditNameModal;
    private bool _showFriendSelector;
    /// <summary>
    /// Null means not loaded yet and shows a spinner; an empty list means the user follows nobody.
    /// It is fetched once and then reused.
    /// </summary>
    private IReadOnlyList<string> _friends;
    private NotificationPane _notification;
    private GroceryItemModal _groceryItemModal;

    #region Layout
    /// <summary>
    /// Sequence numbers are fixed per source position. RenderGroceryItem reuses 58–96 for every
    /// row, so new numbers must not overlap those ranges.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // The main view is hidden rather than removed while a panel is open, so its elements and
        // captured row references stay in place.
        builder.AddAttribute(1, "style", _showEditNameModal || _showFriendSelector ? "display: none" : "");
        builder.AddAttribute(2, CssScope);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "header");
        builder.AddAttribute(5, CssScope);
        builder.OpenElement(6, "button");
        builder.AddAttribute(7, "class", "header__back-button");
        builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
        builder.AddAttribute(9, CssScope);
        builder.AddMarkupContent(10, "<span class=\"fas fa-angle-left fa-lg\" b-zq1avckvnf></span>");
        builder.CloseElement();
        builder.AddMarkupContent(11, " ");
        builder.AddMarkupContent(12, "<div class=\"header__title\" style=\"font-size: var(--md-text); font-weight: 500;\" b-zq1avckvnf>Overview</div> <div style=\"height: 30px; width: 43px;\" b-zq1avckvnf></div>");
        builder.CloseElement();
        builder.AddMarkupContent(13, " ");

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "header__grocery-title");
        builder.AddAttribute(16, CssScope);
        builder.OpenComponent<EditTitle>(17);
        builder.AddAttribute(18, "Title", _groceryList?.Name);
        builder.AddAttribute(19, "Css", "font-size: var(--lg-text);");
        builder.AddAttribute(20, "IsCenter", true);
        builder.AddAttribute(21, "OnClickEdit", EventCallback.Factory.Create(this, OpenEditNameModal));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(22, " ");

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "grocery-buttons");
        builder.AddAttribute(25, CssScope);

        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenRecipeSelector));
        builder.AddAttribute(28, CssScope);
        builder.AddMarkupContent(29, "<span class=\"fas fa-plus\" b-zq1avckvnf></span> Recipe");
        builder.CloseElement();
        builder.AddMarkupContent(30, " ");

        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SelectFromDays));
        builder.AddAttribute(33, CssScope);
        builder.AddMarkupContent(34, "<span class=\"fas fa-plus\" b-zq1avckvnf></span> Day");
        builder.CloseElement();
        builder.AddMarkupContent(35, " ");

        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddGroceryItemAsync));
        builder.AddAttribute(38, CssScope);
        builder.AddMarkupContent(39, "<span class=\"fas fa-plus\" b-zq1avckvnf></span> Item");
        builder.CloseElement();
        builder.AddMarkupContent(40, " ");

        builder.OpenElement(41, "div");
        // The toggle only flips the flag. The EventCallback re-renders the component after the
        // handler, which re-applies the filter below.
        builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
        {
            _showCrossedItems = !_showCrossedItems;
        }));
        builder.AddAttribute(43, CssScope);
        builder.OpenElement(44, "span");
        builder.AddAttribute(45, "class", "fas " + (_showCrossedItems ? "fa-eye" : "fa-eye-slash"));
        builder.AddAttribute(46, CssScope);
        builder.CloseElement();
        builder.AddContent(47, " Cross");
        builder.CloseElement();
        builder.AddMarkupContent(48, " ");

        builder.OpenElement(49, "div");
        builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenFriendSelector));
        builder.AddAttribute(51, CssScope);
        builder.AddMarkupContent(52, "<span class=\"fas fa-user\" b-zq1avckvnf></span> Share");
        builder.CloseElement();
        builder.CloseElement();

        // _groceryList stays null until the fetch in OnInitializedAsync completes.
        if (_groceryList == null)
        {
            builder.OpenComponent<Loading>(53);
            builder.CloseComponent();
        }
        else
        {
            // The empty message is added on top of the item container, which is still rendered
            // with no rows.
            if (_groceryList.Items.Count == 0)
                builder.AddMarkupContent(54, "<div class=\"grocery-list__no-items\" b-zq1avckvnf>No grocery items</div>");

            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "grocery-items");
            builder.AddAttribute(57, CssScope);
            foreach (GroceryItem listItem in _groceryList.Items)
            {
                // For example, with _showCrossedItems false, an item with Selected true is
                // skipped, while an unselected item is always shown.
                if (!listItem.Selected || _showCrossedItems)
                    RenderGroceryItem(builder, listItem);
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(97, " ");

        builder.OpenElement(98, "div");
        builder.AddAttribute(99, "style", _showEditNameModal ? "" : "display:none;");
        builder.AddAttribute(100, CssScope);
        builder.OpenComponent<NavBackHeader>(101);
        // The back arrow submits the name. A blank name keeps the panel open with an error instead
        // of leaving.
        builder.AddAttribute(102, "OnBack", EventCallback.Factory.Create(this, SubmitEditNameAsync));
        builder.AddAttribute(103, "Title", "Change Grocery Name");
        builder.AddAttribute(104, "ChildContent", new RenderFragment(RenderEditNameContent));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(119, " ");

        builder.OpenComponent<GroceryItemModal>(120);
        builder.AddAttribute(121, "OnSave", EventCallback.Factory.Create(this, OnSaveGroceryItem));
        // The captured reference is used by EditGroceryItemAsync and AddGroceryItemAsync. It is
        // only set after the first render.
        builder.AddComponentReferenceCapture(122, value => _groceryItemModal = (GroceryItemModal)value);
        builder.CloseComponent();
        builder.AddMarkupContent(123, " ");

        builder.OpenElement(124, "div");
        builder.AddAttribute(125, "style", _showFriendSelector ? "display: block" : "display:none;");
        builder.AddAttribute(126, CssScope);
        builder.OpenComponent<NavBackHeader>(127);
        builder.AddAttribute(128, "OnBack", EventCallback.Factory.Create(this, CloseFriendSelector));
        builder.AddAttribute(129, "Title", "Share Groceries");
        builder.AddAttribute(130, "ChildContent", new RenderFragment(RenderFriendSelectorContent));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(140, " ");

        builder.OpenComponent<NotificationPane>(141);
        builder.AddAttribute(142, "ShowCheckMark", true);
        // ShareWithFriend uses this reference to confirm a share.
        builder.AddComponentReferenceCapture(143, value => _notification = (NotificationPane)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders one row: the name and optional description, which open the item in the modal; a
    /// toggle button whose icon depends on Selected; and a delete element.
    /// </summary>
    private void RenderGroceryItem(RenderTreeBuilder builder, GroceryItem listItem)
    {
        builder.OpenElement(58, "div");
        builder.AddAttribute(59, "class", "grocery-items__row-container");
        builder.AddAttribute(60, CssScope);
        // Keyed by item Id, so an item rendered again replaces its earlier entry instead of adding
        // one.
        builder.AddElementReferenceCapture(61, value => _refs[listItem.Id] = value);

        builder.OpenElement(62, "div");
        builder.AddAttribute(63, "class", "grocery-items__row");
        builder.AddAttribute(64, CssScope);

        builder.OpenElement(65, "div");
        builder.AddAttribute(66, "class", "grocery-items__description");
        // The lambda captures this loop's item, so each row opens its own item.
        builder.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditGroceryItemAsync(listItem)));
        builder.AddAttribute(68, CssScope);

        builder.OpenElement(69, "div");
        builder.AddAttribute(70, "class", "my-nowrap");
        builder.AddAttribute(71, "style", "font-size: var(--md-text); font-weight: 500; " + (listItem.Selected ? "color:var(--primary2-text)" : "color:var(--primary-text)"));
        builder.AddAttribute(72, CssScope);
        if (listItem.Selected)
            builder.AddMarkupContent(73, "<div class=\"grocery-items__completed\" b-zq1avckvnf></div>");
        builder.AddContent(74, listItem.Name);
        builder.CloseElement();

        if (!string.IsNullOrWhiteSpace(listItem.Description))
        {
            builder.OpenElement(75, "div");
            builder.AddAttribute(76, "class", "my-nowrap");
            builder.AddAttribute(77, "style", "font-size:var(--md-text);");
            builder.AddAttribute(78, CssScope);
            if (listItem.Selected)
                builder.AddMarkupContent(79, "<div class=\"grocery-items__completed\" b-zq1avckvnf></div>");
            builder.AddContent(80, listItem.Description);
            builder.CloseElement();
        }
        builder.CloseElement();

        // Both branches call the same toggle, and only the icon and its colour differ: undo for a
        // crossed item, check for an open one.
        if (listItem.Selected)
        {
            builder.OpenElement(81, "button");
            builder.AddAttribute(82, "style", "background-color: transparent; border: none; padding: 5px; margin-right: -5px;");
            builder.AddAttribute(83, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleItemStateChange(listItem)));
            builder.AddAttribute(84, CssScope);
            builder.AddMarkupContent(85, "<span class=\"fa fa-lg fa-rotate-left\" style=\"color:var(--primary2-text); font-size: 22px; padding-right: 0; margin-right: 0;\" b-zq1avckvnf></span>");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(86, "button");
            builder.AddAttribute(87, "style", "background-color: transparent; border: none; padding: 5px; margin-right: -5px;");
            builder.AddAttribute(88, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleItemStateChange(listItem)));
            builder.AddAttribute(89, CssScope);
            builder.AddMarkupContent(90, "<span class=\"fa fa-lg fa-check\" style=\"color:var(--fat); font-size: 25px; padding-right: 0; margin-right: 0;\" b-zq1avckvnf></span>");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(91, " ");

        builder.OpenElement(92, "div");
        builder.AddAttribute(93, "class", "grocery-items__delete");
        builder.AddAttribute(94, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(listItem)));
        builder.AddAttribute(95, CssScope);
        builder.AddMarkupContent(96, " Delete ");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Typing only updates editName. Nothing reaches _groceryList until SubmitEditNameAsync runs.
    /// </summary>
    private void RenderEditNameContent(RenderTreeBuilder builder)
    {
        if (editNameModalErrorMessage != null)
        {
            builder.OpenElement(105, "div");
            builder.AddAttribute(106, "style", "padding: 5px 10px; margin-top:calc(15px + 3.5rem); margin-bottom:0; background-color: var(--error); color: var(--error-text);");
            builder.AddAttribute(107, CssScope);
            builder.AddContent(108, editNameModalErrorMessage);
            builder.CloseElement();
        }
        builder.AddMarkupContent(109, "<div style=\"font-size:var(--sm-text); color:grey; padding:10px;\" b-zq1avckvnf>* Indicates required</div> ");
        builder.OpenElement(110, "div");
        builder.AddAttribute(111, "style", "border-bottom: 1px solid var(--main-outline);");
        builder.AddAttribute(112, CssScope);
        builder.OpenComponent<TextInput>(113);
        builder.AddAttribute(114, "Placeholder", "e.g. 1 Week");
        builder.AddAttribute(115, "Label", "Name *");
        builder.AddAttribute(116, "NoBorder", true);
        builder.AddAttribute(117, "Value", editName);
        builder.AddAttribute(118, "ValueChanged", EventCallback.Factory.Create<string>(this, value =>
        {
            editName = value;
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Covers three states in order: not loaded (spinner), loaded but empty (message), and loaded
    /// with users, one clickable entry each.
    /// </summary>
    private void RenderFriendSelectorContent(RenderTreeBuilder builder)
    {
        if (_friends == null)
        {
            builder.AddMarkupContent(131, "<div style=\"display: flex; align-items: center; justify-content: center; background-color: var(--main);\" b-zq1avckvnf><div class=\"spinner-border\" role=\"status\" style=\"margin: 15px\" b-zq1avckvnf></div></div>");
            return;
        }
        if (_friends.Count == 0)
        {
            builder.AddMarkupContent(132, "<div class=\"select-friend__title\" b-zq1avckvnf>You are not following any friends</div>");
            return;
        }
        builder.AddMarkupContent(133, "<div class=\"select-friend__title\" b-zq1avckvnf>Select friend to share grocery list with</div> ");
        builder.OpenElement(134, "div");
        builder.AddAttribute(135, "class", "select-friend__container");
        builder.AddAttribute(136, CssScope);
        foreach (string friend in _friends)
        {
            builder.OpenComponent<UsernameDisplay>(137);
            builder.AddAttribute(138, "Username", friend);
            // The clicked username is passed to ShareWithFriend.
            builder.AddAttribute(139, "OnUserClick", EventCallback.Factory.Create<string>(this, ShareWithFriend));
            builder.CloseComponent();
        }
        builder.CloseElement();
    }
    #endregion

    /// <summary>
    /// Until the awaited fetch returns, BuildRenderTree shows the Loading component.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        MainLayout.ShowNav = true;

        _groceryList = await _valtavanService.GetGroceryListAsync(Id);
    }
    /// <summary>
    /// Builds the parameter dictionary a caller passes to the page stack. OnClose is added only
    /// when given, so the component keeps its default callback. For example, GetParameters("abc")
    /// yields a single entry, Id = "abc".
    /// </summary>
    public static Dictionary<string, object> GetParameters(string groceryListId, EventCallback? onClose = null)
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>()
        {
            { nameof(Id), groceryListId }
        };

        if (onClose is not null)
            parameters.Add(nameof(OnClose), onClose);

        return parameters;
    }

    /// <summary>
    /// The first callback restores the nav bar when the selector closes. The second receives the
    /// chosen dates and fills the list.
    /// </summary>
    private void SelectFromDays()
    {
        Dictionary<string, object> parameters = DateMultiSelectorMonth.GetParameters(
            EventCallback.Factory.Create(this, () =>
            {
                MainLayout.ShowNav = true;
            }),
            EventCallback.Factory.Create<DateTime[]>(this, AddGroceriesToListAsync), null);

        _pageStackService.PushPage<DateMultiSelectorMonth>(parameters);

    }
    /// <summary>
    /// Makes one PlanSelected with Amount 1 per chosen date, fetching each day's log in turn, so
    /// three dates mean three sequential awaits. Existing items go to the presenter keyed by Id,
    /// which requires every current item to have a distinct, non-null Id or ToDictionary throws.
    /// </summary>
    private async Task AddGroceriesToListAsync(DateTime[] selectedDays)
    {
        List<PlanSelected> plansForGroceries = new List<PlanSelected>();
        foreach (DateTime date in selectedDays)
        {
            DayMealPlanViewItem planViewItem = await _foodLoggerService.GetDayLogInfo(date);
            plansForGroceries.Add(new PlanSelected
            {
                Amount = 1,
                Plan = planViewItem
            });
        }

        //Generating the grocery items and adding them to a list to save.
        _groceryList.Items = await _groceryListPresenter.GenerateGroceryItems(
            plansForGroceries,
            _groceryList.Items.ToDictionary(key => key.Id, value => value));
        // The list is saved before the selector page is popped, so returning shows items that are
        // already persisted.
        await _grocerySyncService.SaveAsync(_groceryList);

        MainLayout.ShowNav = true;
        _pageStackService.PopPage();
    }
    #region Add Grocery Recipe Items
    /// <summary>
    /// Mirrors SelectFromDays: the first callback restores the nav bar, and the second receives the
    /// picked recipe.
    /// </summary>
    private void OpenRecipeSelector()
    {
        Dictionary<string, object> parameters = RecipeSelector.GetParameters(
            EventCallback.Factory.Create(this, () =>
            {
                MainLayout.ShowNav = true;
            }),
            EventCallback.Factory.Create<RecipeViewItem>(this, OnRecipeSelected)
        );
        _pageStackService.PushPage<RecipeSelector>(parameters);
    }
    /// <summary>
    /// Same flow as AddGroceriesToListAsync, but the presenter overload for one recipe is
    /// synchronous.
    /// </summary>
    private async Task OnRecipeSelected(RecipeViewItem recipe)
    {
        //Generating the grocery items and adding them to a list to save.
        _groceryList.Items = _groceryListPresenter.GenerateGroceryItems(
            recipe,
            _groceryList.Items.ToDictionary(key => key.Id, value => value));
        await _grocerySyncService.SaveAsync(_groceryList);

        MainLayout.ShowNav = true;
        _pageStackService.PopPage();
    }
    #endregion

    /// <summary>
    /// Removes the item by reference from a copy of Items, then puts that copy in place of Items.
    /// The horizontal scroll of every captured row is reset to the left.
    /// </summary>
    private async Task Delete(GroceryItem groceryItem)
    {
        _mauiMessenger.ClickEffect();

        List<GroceryItem> items = _groceryList.Items.ToList();
        items.Remove(groceryItem);
        _groceryList.Items = items;

        foreach (ElementReference elementRef in _refs.Values)
            await JSAdapter.ScrollToLeft(_jsRuntime, elementRef);

        // Re-renders before the save is awaited, so the row disappears without waiting for
        // persistence.
        StateHasChanged();

        await _grocerySyncService.SaveAsync(_groceryList);
    }

    #region Share with Friends
    /// <summary>
    /// The flag is set before loading so the panel opens straight away on the spinner. The
    /// following list is fetched only on the first open.
    /// </summary>
    private async Task OpenFriendSelector()
    {
        _showFriendSelector = true;
        if (_friends == null)
        {
            ValtaVanUser user = (await AuthenticationState).User.Claims.ToUser();
            _friends = await _getStreamService.GetFollowingAsync(user.Username, 0);
        }
    }
    private void CloseFriendSelector()
    {
        _showFriendSelector = false;
    }
    /// <summary>
    /// Closes the panel before the network call, then shows the confirmation for 2000 ms once the
    /// share completes.
    /// </summary>
    private async Task ShareWithFriend(string username)
    {
        _showFriendSelector = false;
        await _getStreamService.ShareGroceryListAsync(username, _groceryList.Id);
        await _notification.ShowMessage($"Successfully shared with {username}", 2000);
    }
    #endregion

    #region Edit Grocery Name
    /// <summary>
    /// A blank or whitespace name sets the error and returns, leaving the panel open. A name equal
    /// to the current one closes the panel without saving. For example, "Week 2" replacing "Week 1"
    /// saves once and closes.
    /// </summary>
    private async Task SubmitEditNameAsync()
    {
        if (string.IsNullOrWhiteSpace(editName))
        {
            editNameModalErrorMessage = "A name needs to be entered.";
            return;
        }

        if (editName != _groceryList.Name)
        {
            _groceryList.Name = editName;
            await _grocerySyncService.SaveAsync(_groceryList);
        }

        _groceryList.Name = editName;
        CloseEditNameModal();
    }
    /// <summary>
    /// Seeds the input with the current name and clears any earlier error before showing the panel.
    /// </summary>
    protected void OpenEditNameModal()
    {
        editName = _groceryList.Name;
        editNameModalErrorMessage = null;
        _showEditNameModal = true;
    }

    protected void CloseEditNameModal()
    {
        _showEditNameModal = false;
    }
    #endregion

    /// <summary>
    /// The owner's OnClose runs before this page is popped.
    /// </summary>
    private async Task CloseAsync()
    {
        await OnClose.InvokeAsync();

        _pageStackService.PopPage();
    }


    #region Grocery Items
    /// <summary>
    /// Flips the crossed state on the item object in place, then saves the whole list.
    /// </summary>
    private async Task HandleItemStateChange(GroceryItem item)
    {
        _mauiMessenger.ClickEffect();

        item.Selected = !item.Selected;
        await _grocerySyncService.SaveAsync(_groceryList);
    }

    /// <summary>
    /// Clearing _newGroceryItem marks this as an edit, so OnSaveGroceryItem saves without
    /// appending.
    /// </summary>
    private Task EditGroceryItemAsync(GroceryItem item)
    {
        _newGroceryItem = null;
        return _groceryItemModal.OpenAsync(item);
    }

    /// <summary>
    /// Fired by the modal's OnSave. In the add case the new item is appended to a copy of Items
    /// before the save. InvokeAsync routes the re-render through the component's dispatcher.
    /// </summary>
    private async Task OnSaveGroceryItem()
    {
        if (_newGroceryItem != null)
        {
            _mauiMessenger.ClickEffect();

            List<GroceryItem> items = _groceryList.Items.ToList();
            items.Add(_newGroceryItem);
            _groceryList.Items = items.ToArray();
        }
        await _grocerySyncService.SaveAsync(_groceryList);

        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// The new item starts uncrossed and joins the list only when the modal reports a save.
    /// </summary>
    private Task AddGroceryItemAsync()
    {
        _newGroceryItem = new GroceryItem { Selected = false };
        return _groceryItemModal.OpenAsync(_newGroceryItem);
    }
    #endregion
}
