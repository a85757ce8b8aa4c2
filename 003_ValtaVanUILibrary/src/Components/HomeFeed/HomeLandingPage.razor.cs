/*
 * Renders the home feed by hand into the render tree and keeps it filled as the user scrolls.
 * OnInitializedAsync loads the first ten feed items while a spinner covers the hidden feed. If
 * that batch is already the end, it also loads twenty popular items. After the first render, a JS
 * scroll module gets the loader and feed element ids plus a .NET reference, and calls back into
 * OnLoadMoreFeed, which asks for the next page after the last shown item's Id. The bell dot
 * mirrors the event aggregator's unseen flag and its NotificationItem events, and DisposeAsync
 * undoes the subscription and the JS setup.
 */
using ValtaVan.Models.Extensions;
using ValtaVan.Models.Feed;
using ValtaVan.UILibrary.Adapters;
using ValtaVan.UILibrary.Authentication;
using ValtaVan.UILibrary.Components.MainLayout;
using ValtaVan.UILibrary.Components.Profile.Recipe;
using ValtaVan.UILibrary.Components.UI;
using ValtaVan.UILibrary.Components.UI.Footer;
using ValtaVan.UILibrary.Extensions;
using ValtaVan.UILibrary.Services;
using ValtaVan.UILibrary.Services.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace ValtaVan.UILibrary.Components.HomeFeed;

[Authorize]
public class HomeLandingPage : ComponentBase, IAsyncDisposable
{
    [CascadingParameter] public MainLayoutWeb? WebLayout { get; set; }
    [CascadingParameter] private Task<AuthenticationState> AuthenticationState { get; set; }
    [Inject] private IStateService _stateService { get; set; }
    [Inject] private IJSRuntime _jsRuntime { get; set; }
    [Inject] private MauiMessenger _mauiMessenger { get; set; }
    [Inject] private IPageStackService _pageStackService { get; set; }
    [Inject] private IEventAggregator _eventAggregator { get; set; }

    /// <summary>
    /// Random ids give each instance its own DOM ids, so the scroll module finds this page's
    /// elements even if another instance is alive.
    /// </summary>
    private string _loaderId = RandomStringGenerator.Create();
    private string _feedId = RandomStringGenerator.Create();

    private IJSObjectReference? _scrollModule;
    private DotNetObjectReference<HomeLandingPage>? _jsRef;

    private bool _loading = true;
    private bool _showNotificationDot;

    /// <summary>
    /// Static, so one permit is shared by every instance in the process, and page loads from any
    /// instance run one at a time.
    /// </summary>
    private static SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);

    /// <summary>
    /// Starts empty, so Count is valid before loading, and the empty-feed button is rendered while
    /// the feed is still hidden.
    /// </summary>
    private IReadOnlyList<FeedItem> _feedItems = new List<FeedItem>();
    private IReadOnlyList<FeedItem> _popularFeedItems = Array.Empty<FeedItem>();

    private ValtaVanUser _authInfo;

    private bool _loadingFeed;
    private bool _isFeedEnd;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "header");
        builder.AddMarkupContent(2, "<img src=\"_content/ValtaVan.UILibrary/images/ValtaVan_logo-white-color.svg\">");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowNotifications));
        builder.AddMarkupContent(5, "<div class=\"header__bell\"><span class=\"fas fa-bell fa-2x\"></span></div>");

        if(_showNotificationDot)
        {
            builder.AddMarkupContent(6, "<div class=\"header__bell-notification\"></div>");
        }

        builder.CloseElement();
        builder.CloseElement();

        if(_loading)
        {
            builder.AddMarkupContent(7, "<div style=\"display: flex; align-items: center; justify-content: center; background-color: var(--main); margin-top: 4rem;\"><div class=\"spinner-border\" role=\"status\" style=\"margin: 15px\"></div></div>");
        }

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "id", _feedId);
        builder.AddAttribute(10, "class", "home-feed");
        builder.AddAttribute(11, "hidden", _loading);

        if(_feedItems.Count == 0)
        {
            builder.OpenElement(12, "button");
            builder.AddAttribute(13, "class", "no-feed");
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavToSearch));
            builder.AddMarkupContent(15, "Start Following Friends<span class=\"fas fa-users fa-lg\" style=\"margin-left: 15px;\"></span>");
            builder.CloseElement();
        }
        else
        {
            foreach(var feedItem in _feedItems)
            {
                // Every item uses sequence 16; the region opened inside RenderFeedItem keeps each
                // item's inner numbers separate.
                RenderFeedItem(builder, 16, feedItem, true);
            }

            if(!_isFeedEnd)
            {
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "id", _loaderId);
                builder.AddAttribute(19, "style", "display: flex; align-items: center; justify-content: center; background-color: var(--main); height: 3.5rem;");
                builder.AddMarkupContent(20, "<div class=\"spinner-border\" role=\"status\" style=\"margin: 15px\"></div>");
                builder.CloseElement();
            }
        }

        // Checked outside the branch above, so popular recipes appear both after a finished feed
        // and after an empty one that is already at its end.
        if(_isFeedEnd)
        {
            builder.AddMarkupContent(21, "<div class=\"popular-feeds-title title-font\">Popular Recipes</div>");

            foreach(var feedItem in _popularFeedItems)
            {
                RenderFeedItem(builder, 22, feedItem, false);
            }
        }

        builder.CloseElement();
    }

    private void RenderFeedItem(RenderTreeBuilder builder, int sequence, FeedItem feedItem, bool showAuthor)
    {
        // The region scopes the sequence numbers 0–25 below, so they can repeat for every item and
        // in both lists without confusing the diff.
        builder.OpenRegion(sequence);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "feed-item__container");

        // Popular items have no author row, so their top padding is removed.
        if(!showAuthor)
        {
            builder.AddAttribute(2, "style", "padding-top: 0; padding-bottom: 5px;");
        }

        if(showAuthor)
        {
            builder.OpenComponent<AuthorRow>(3);
            builder.AddAttribute(4, "Author", feedItem.Author);
            builder.CloseComponent();
        }

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "feed-title-info");
        // The lambda captures this iteration's feedItem, so each title opens its own recipe.
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateToRecipe(feedItem.Author, feedItem.Foreign_id)));
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "feed-item__title");
        builder.AddContent(10, feedItem.Object);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "feed-item");
        builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateToRecipe(feedItem.Author, feedItem.Foreign_id)));

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "feed-item__image-container");
        builder.OpenElement(16, "img");
        builder.AddAttribute(17, "class", "feed-item__image");
        builder.AddAttribute(18, "src", feedItem.Foreign_id.ToImageUrl());
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "feed-item__nutrition");
        builder.OpenComponent<NutrientTotal>(21);
        // Calories round to whole numbers and macros to one decimal, for example 412.6 becomes 413
        // and 23.46 becomes 23.5; Math.Round rounds midpoints to even by default, so 2.25 becomes
        // 2.2.
        builder.AddAttribute(22, "Calories", Math.Round(feedItem.Calories, 0));
        builder.AddAttribute(23, "Protein", Math.Round(feedItem.Protein, 1));
        builder.AddAttribute(24, "Carbs", Math.Round(feedItem.Carbs, 1));
        builder.AddAttribute(25, "Fat", Math.Round(feedItem.Fat, 1));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        builder.CloseRegion();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Only on the first render, so the module and the .NET reference are created once and
        // DisposeAsync has a single pair to release.
        if(firstRender)
        {
            _scrollModule = await JSAdapter.CreateScrollModule(_jsRuntime, _loaderId, _feedId);
            _jsRef = DotNetObjectReference.Create(this);

            await JSAdapter.SetupScrollHandler<HomeLandingPage>(_scrollModule, _jsRef);

            _mauiMessenger.HideShield();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        WebLayout.ShowNav = true;

        // Seeds the dot from the aggregator's current flag, so notifications that arrived before
        // this page was built still show; later ones arrive through the subscription.
        _showNotificationDot = _eventAggregator.HasUnseenNotifications;
        _eventAggregator.Subscribe<NotificationItem>(OnNewNotification);

        _authInfo = (await AuthenticationState).User.Claims.ToUser();

        // No cursor is passed here, so this asks for the first page of ten.
        var result = await _stateService.GetHomeFeedItemsAsync(_jsRuntime, _authInfo.Username, 10);

        _feedItems = result.items;

        //Popular items are requested once the feed has reached the end.
        if(result.isEnd)
        {
            _isFeedEnd = true;

            var popularItemsResult = await _stateService.GetTagFeedItemsAsync(_jsRuntime, "all", 20);

            // Popular items are reversed, then copied into an array.
            _popularFeedItems = popularItemsResult.items.Reverse().ToArray();
        }

        // Clearing this removes the spinner, unhides the feed and lets OnLoadMoreFeed start
        // paging.
        _loading = false;
    }

    [JSInvokable]
    public async Task OnLoadMoreFeed()
    {
        // Scroll callbacks that arrive during the initial load are ignored, so paging never races
        // the first fetch.
        if(_loading)
        {
            return;
        }

        await OnScrollHomeFeed();
    }

    public async ValueTask DisposeAsync()
    {
        // Unsubscribed first, so the aggregator stops calling StateHasChanged on a component that
        // is going away.
        _eventAggregator.Unsubscribe<NotificationItem>(OnNewNotification);

        if(_scrollModule is not null)
        {
            // The JS handler is removed while the module is still alive, because the module is
            // needed to remove it.
            await JSAdapter.DisposeScrollHandler(_scrollModule);
            await _scrollModule.DisposeAsync();
            _scrollModule = null;
        }

        if(_jsRef is not null)
        {
            // Disposed last, once the scroll handler that used it is gone.
            _jsRef.Dispose();
            _jsRef = null;
        }
    }

    public void OnNewNotification(NotificationItem notification)
    {
        _showNotificationDot = true;
        // StateHasChanged is needed because the aggregator, not a UI event, triggers this method.
        StateHasChanged();
    }

    private async Task OnScrollHomeFeed()
    {
        // Checked before waiting on the semaphore, so repeated scroll events during a load return
        // at once instead of queueing.
        if(_isFeedEnd || _loadingFeed)
        {
            return;
        }

        await _semaphoreSlim.WaitAsync();

        _loadingFeed = true;

        try
        {
            // The cursor is the Id of the last item now shown; the returned Items then replace the
            // list instead of being appended.
            var result = await _stateService.GetHomeFeedItemsAsync(_jsRuntime, _authInfo.Username, 10, _feedItems[_feedItems.Count - 1].Id);

            _feedItems = result.items;

            if(result.isEnd)
            {
                _isFeedEnd = true;

                var popularItemsResult = await _stateService.GetTagFeedItemsAsync(_jsRuntime, "all", 20);

                _popularFeedItems = popularItemsResult.items.Reverse().ToArray();
            }

            // InvokeAsync is used because this path starts from a JS interop call, so rendering goes
            // through the renderer's dispatcher.
            await InvokeAsync(StateHasChanged);
        }
        finally
        {
            // Released even when a fetch fails, so a later scroll can load again.
            _semaphoreSlim.Release();

            _loadingFeed = false;
        }
    }

    private void NavigateToRecipe(string username, string recipeId)
    {
        var navParams = EditRecipe.GetParameters(username, recipeId);
        _pageStackService.PushPage<EditRecipe>(navParams);
    }

    private void ShowNotifications()
    {
        // Clears the shared flag as well as the local one, so pages built later also start without
        // the dot.
        _eventAggregator.SetHasUnseenNotifications(false);
        _showNotificationDot = false;

        _pageStackService.PushPage<HomeNotificationsPage>();
    }

    private void NavToSearch()
    {
        // Sends the user to the search page on the Search tab, to find people to follow.
        _pageStackService.NavigateToPageOnSpecifiedTab<Search.SearchPage>(TabType.Search);
    }
}
