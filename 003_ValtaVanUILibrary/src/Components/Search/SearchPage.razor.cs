/*
 * Drives an authorized search screen with two parts: a tag-filtered recipe feed that loads more
 * items on scroll, and a username lookup over the global user list. On the first render, a script
 * scroll module is created and given a .NET reference, so script can call OnLoadMoreFeed. Choosing
 * a filter on the pushed filter page runs OnFilterChanged, which detaches the scroll handler,
 * refetches the first page for the new tag and reattaches the handler. Feed paging state lives in
 * _feedItems, _isFeedEnd and _loadingFeed.
 */
using Microsoft.JSInterop;
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using ValtaVan.UILibrary.Services.Interfaces;
using ValtaVan.UILibrary.Components.Profile.Recipe;
using ValtaVan.UILibrary.Components.MainLayout;
using ValtaVan.Models.Feed;
using ValtaVan.UILibrary.Adapters;
using Microsoft.AspNetCore.Components.Authorization;
using ValtaVan.Models.User;

namespace ValtaVan.UILibrary.Components.Search;

[Authorize]
public partial class SearchPage : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Cascaded from the layout and dereferenced with ! during initialization and in filter
    /// callbacks, so the page must be rendered inside that layout.
    /// </summary>
    [CascadingParameter]
    public MainLayoutWeb? WebLayout { get; set; }

    [CascadingParameter]
    Task<AuthenticationState>? AuthenticationState { get; set; }

    [Inject]
    private IStateService _stateService { get; set; } = null!;

    [Inject]
    private IJSRuntime _jsRuntime { get; set; } = null!;

    [Inject]
    private IGlobalUsersService _globalUsersService { get; set; } = null!;

    [Inject]
    private IPageStackService _pageStackService { get; set; } = null!;

    /// <summary>
    /// These random ids are handed to the scroll module on first render to identify the loader and
    /// feed elements.
    /// </summary>
    private string _loaderId = RandomStringGenerator.Create();

    private string _feedId = RandomStringGenerator.Create();

    private bool _rerender;

    private DotNetObjectReference<SearchPage> _jsRef = null!;

    private IJSObjectReference _scrollModule = null!;

    /// <summary>
    /// Holds the tag sent to the feed service and its display label; the defaults match those
    /// GetTagSelectionInfo returns when both filters are All.
    /// </summary>
    private (string tag, string selectedTag) _tagInfo = ("all", "All");

    private IReadOnlyList<FeedItem> _feedItems = Array.Empty<FeedItem>();

    private DietType _dietChecked = DietType.All;

    private FoodCategoryType _categoryChecked = FoodCategoryType.All;

    private bool _isLoading = true;

    private string _searchText = string.Empty;

    private IReadOnlyList<UserResult> _filteredUsernames = Array.Empty<UserResult>();

    private bool _loadingFeed = false;

    private bool _isFeedEnd = false;

    /// <summary>
    /// The field is static, so a single permit is shared by every SearchPage instance and their
    /// load-more fetches run one at a time.
    /// </summary>
    private static SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);

    /// <summary>
    /// Started in initialization without being awaited, so the user refresh overlaps the first feed
    /// fetch; FilterResults awaits it before querying.
    /// </summary>
    private Task _usernamesTask = null!;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Scroll setup needs rendered elements, so it runs once, and later renders reuse the same
        // module and reference.
        if (firstRender is false) return;

        _scrollModule = await JSAdapter.CreateScrollModule(_jsRuntime, _loaderId, _feedId);

        _jsRef = DotNetObjectReference.Create(this);

        await JSAdapter.SetupScrollHandler(_scrollModule, _jsRef);
    }

    protected override async Task OnInitializedAsync()
    {
        WebLayout!.ShowNav = true;

        _usernamesTask = _globalUsersService.MakeSureUsersUpToDateAsync();

        // First page: 20 items, where an empty cursor means starting from the beginning.
        var (items, isEnd) = await _stateService.GetTagFeedItemsAsync(_jsRuntime, _tagInfo.tag, 20, "");

        _feedItems = items;

        if (isEnd)
        {
            _isFeedEnd = true;
        }

        _isLoading = false;
    }

    [JSInvokable]
    public async Task OnLoadMoreFeed()
    {
        // Stops once the service has reported the end, and drops calls that arrive while a fetch
        // is still marked in progress.
        if (_isFeedEnd || _loadingFeed) return;

        await _semaphoreSlim.WaitAsync();

        _loadingFeed = true;

        try
        {
            // The cursor is the Id of the last item held, and the returned list replaces
            // _feedItems rather than being appended to it.
            var (items, isEnd) = await _stateService.GetTagFeedItemsAsync(_jsRuntime, _tagInfo.tag, 20, _feedItems[_feedItems.Count - 1].Id);

            _feedItems = items;

            if (isEnd)
            {
                _isFeedEnd = true;
            }

            // This method is invoked from script rather than a UI event, so a render is requested
            // explicitly.
            StateHasChanged();
        }
        finally
        {
            // Runs even if the fetch throws, so the permit and the loading flag never stay held.
            _semaphoreSlim.Release();

            _loadingFeed = false;
        }
    }

    public async ValueTask DisposeAsync()
    {
        // The null checks let disposal run before first-render setup has completed.
        if (_scrollModule is not null)
        {
            await JSAdapter.DisposeScrollHandler(_scrollModule);

            await _scrollModule.DisposeAsync();

            _scrollModule = null!;
        }

        if (_jsRef is not null)
        {
            _jsRef.Dispose();

            _jsRef = null!;
        }
    }

    private void OpenFilterPage()
    {
        // The filter page receives the current choices and two callbacks, and both callbacks show
        // the nav again.
        var parameters = SearchPageFilter.GetParameters(
            _dietChecked,
            _categoryChecked,
            onFilterChange: EventCallback.Factory.Create<(DietCheckboxItem, FoodCategoryCheckboxItem)>(this, OnFilterChanged),
            onGoBack: EventCallback.Factory.Create(this, () =>
            {
                WebLayout!.ShowNav = true;
            })
        );

        _pageStackService.PushPage<SearchPageFilter>(parameters);
    }

    private async Task OnFilterChanged((DietCheckboxItem, FoodCategoryCheckboxItem) checkboxes)
    {
        WebLayout!.ShowNav = true;

        // An unchanged selection only restores the nav and skips the refetch.
        if (_dietChecked == checkboxes.Item1.DietType && _categoryChecked == checkboxes.Item2.CategoryType) return;

        _dietChecked = checkboxes.Item1.DietType;

        _categoryChecked = checkboxes.Item2.CategoryType;

        _tagInfo = GetTagSelectionInfo(checkboxes.Item1, checkboxes.Item2);

        _isLoading = true;

        // The handler stays detached until the new first page is in place, so no load-more call
        // pages the old feed meanwhile.
        await JSAdapter.DisposeScrollHandler(_scrollModule);

        _rerender = true;

        StateHasChanged();

        // Reset before fetching so that the new tag can page even if the previous one had ended.
        _isFeedEnd = false;

        var (items, isEnd) = await _stateService.GetTagFeedItemsAsync(_jsRuntime, _tagInfo.tag, 20, "");

        _feedItems = items;

        if (isEnd)
        {
            _isFeedEnd = true;
        }

        await Task.Delay(100);

        _rerender = false;

        StateHasChanged();

        // Reattaches the same module and _jsRef that were created on first render.
        await JSAdapter.SetupScrollHandler(_scrollModule, _jsRef);

        _isLoading = false;
    }

    private (string tag, string selectedTag) GetTagSelectionInfo(DietCheckboxItem dietSelected, FoodCategoryCheckboxItem categorySelected)
    {
        string tag;

        string selectedTag;

        // With both filters set, the tag joins the lowercased enum names with an underscore and
        // the label joins the display names with a space; with one set, only that one is used;
        // with neither, the result is "all"/"All".
        if (dietSelected.DietType != DietType.All && categorySelected.CategoryType != FoodCategoryType.All)
        {
            tag = $"{dietSelected.DietType.ToString().ToLower()}_{categorySelected.CategoryType.ToString().ToLower()}";

            selectedTag = $"{dietSelected.Name} {categorySelected.Name}";
        }
        else if (dietSelected.DietType != DietType.All)
        {
            tag = $"{dietSelected.DietType.ToString().ToLower()}";

            selectedTag = $"{dietSelected.Name}";
        }
        else if (categorySelected.CategoryType != FoodCategoryType.All)
        {
            tag = $"{categorySelected.CategoryType.ToString().ToLower()}";

            selectedTag = $"{categorySelected.Name}";
        }
        else
        {
            tag = "all";

            selectedTag = "All";
        }

        return (tag, selectedTag);
    }

    private void NavigateToRecipe(string recipeId, string username)
    {
        var parameters = EditRecipe.GetParameters(username, recipeId);

        _pageStackService.PushPage<EditRecipe>(parameters);
    }

    private async Task FilterResults(ChangeEventArgs e)
    {
        _searchText = e.Value!.ToString()!;

        await FilterResults();
    }

    private async Task FilterResults()
    {
        // Empty text clears the results at once without touching the user service.
        if (string.IsNullOrEmpty(_searchText))
        {
            _filteredUsernames = Array.Empty<UserResult>();

            return;
        }

        _isLoading = true;

        // Once the task has completed, later awaits return immediately, so only the first search
        // waits for the refresh.
        await _usernamesTask;

        _filteredUsernames = await _globalUsersService.GetUsersStartWithAsync(_searchText);

        _isLoading = false;
    }

    private void ClearSearch()
    {
        _filteredUsernames = Array.Empty<UserResult>();

        _searchText = string.Empty;
    }
}
