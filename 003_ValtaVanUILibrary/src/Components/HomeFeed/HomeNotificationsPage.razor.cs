/*
 * Shows the signed-in user's notifications as a scrolling feed under a back header, with infinite
 * loading driven from JavaScript. OnInitializedAsync loads the first page from the state service
 * and subscribes to new-notification events. After the first render, a scroll module is created
 * for the loader and feed element ids and given a .NET reference, so it can call OnLoadMoreFeed.
 * Each notification group becomes a row chosen by its verb: follow, log-sharing changes, or a
 * shared grocery list that can be saved. DisposeAsync unsubscribes and releases the JavaScript
 * objects.
 */
using ValtaVan.Models.Feed;
using ValtaVan.UILibrary.Adapters;
using ValtaVan.UILibrary.Authentication;
using ValtaVan.UILibrary.Extensions;
using ValtaVan.UILibrary.Exceptions;
using ValtaVan.UILibrary.Services;
using ValtaVan.UILibrary.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ValtaVan.UILibrary.Components.Profile;
using ValtaVan.UILibrary.Components.Groceries;
using ValtaVan.UILibrary.Components.UI;
using ValtaVan.UILibrary.Components.UI.Header;
using Microsoft.JSInterop;

namespace ValtaVan.UILibrary.Components.HomeFeed;

public class HomeNotificationsPage : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Static, so one fetch of more notifications at a time is allowed across every instance of
    /// this page, not just within one.
    /// </summary>
    private static SemaphoreSlim _semaphoreSlimNotificaitons = new(1, 1);

    /// <summary>
    /// Scope attribute added to each element so the page's scoped CSS rules match the elements
    /// built here.
    /// </summary>
    private const string CssScope = "b-cxay8pauqr";

    [Inject] private IPageStackService _pageStackService { get; set; }
    [Inject] private IJSRuntime _jsRuntime { get; set; }
    [Inject] private IStateService _stateService { get; set; }
    [Inject] private IValtaVanService _valtavanService { get; set; }
    [Inject] private IEventAggregator _eventAggregator { get; set; }
    [CascadingParameter] private Task<AuthenticationState> AuthenticationState { get; set; }

    /// <summary>
    /// Random element ids shared with the scroll module, so each page instance's loader and feed
    /// container can be found in the DOM.
    /// </summary>
    private string _loaderId = RandomStringGenerator.Create();
    private string _feedId = RandomStringGenerator.Create();
    /// <summary>
    /// True until OnInitializedAsync has its first result; while true, only a spinner renders and
    /// OnLoadMoreFeed ignores calls.
    /// </summary>
    private bool _loadingNotifications = true;

    /// <summary>
    /// Set while a paging fetch is running, so extra scroll callbacks that arrive during the fetch
    /// return early.
    /// </summary>
    private bool _loadingNotificationFeed = false;

    /// <summary>
    /// Item1 is the notification groups to show, Item2 the group ids whose row is highlighted, and
    /// Item3 marks that no further page is available. When Item3 is set, the end message shows and
    /// paging stops.
    /// </summary>
    private (NotificationGroup[], HashSet<string>, bool) _notificationResult;

    private DotNetObjectReference<HomeNotificationsPage>? _jsRef;
    private IJSObjectReference? _scrollModule;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<NavBackHeader>(0);
        builder.AddAttribute(1, "OnBack", EventCallback.Factory.Create(this, Back));
        builder.AddAttribute(2, "Title", "Notifications");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(feedBuilder =>
        {
            feedBuilder.OpenElement(4, "div");
            feedBuilder.AddAttribute(5, "id", _feedId);
            feedBuilder.AddAttribute(6, "class", "container");
            feedBuilder.AddAttribute(7, CssScope);
            // The spinner replaces the whole list until the first load completes, so
            // _notificationResult is never read while still at its default value.
            if(_loadingNotifications)
            {
                feedBuilder.AddMarkupContent(8, "<div style=\"display: flex; align-items: center; justify-content: center; background-color: var(--main);\" b-cxay8pauqr><div class=\"spinner-border\" role=\"status\" style=\"margin: 15px\" b-cxay8pauqr></div></div>");
            }
            else
            {
                // The four verb checks are separate ifs on distinct strings, so a group gets at
                // most one row, and a group with any other verb renders nothing.
                foreach(var notification in _notificationResult.Item1)
                {
                    if(notification.Verb == "follow")
                    {
                        feedBuilder.OpenComponent<NotificationRowItem>(9);
                        // Each row reads only the first activity of the group, so a group is
                        // expected to hold at least one activity.
                        feedBuilder.AddAttribute(10, "Username", notification.Activities[0].Object);
                        // The highlight comes from Item2, so only groups whose id appears in that
                        // set get the highlighted background.
                        feedBuilder.AddAttribute(11, "HighlightBackground", _notificationResult.Item2.Contains(notification.Id));
                        feedBuilder.AddAttribute(12, "OnClicked", EventCallback.Factory.Create(this, () => NavToUser(notification.Activities[0].Object)));
                        feedBuilder.AddAttribute(13, "ChildContent", (RenderFragment)(rowBuilder =>
                        {
                            rowBuilder.OpenElement(14, "div");
                            rowBuilder.AddAttribute(15, "class", "notification__message-container");
                            rowBuilder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavToUser(notification.Activities[0].Object)));
                            rowBuilder.AddAttribute(17, CssScope);
                            rowBuilder.OpenElement(18, "div");
                            rowBuilder.AddAttribute(19, "class", "notification__message");
                            rowBuilder.AddAttribute(20, CssScope);
                            rowBuilder.OpenElement(21, "span");
                            rowBuilder.AddAttribute(22, "style", "font-weight:700;");
                            rowBuilder.AddAttribute(23, CssScope);
                            rowBuilder.AddContent(24, notification.Activities[0].Object);
                            rowBuilder.CloseElement();
                            rowBuilder.AddMarkupContent(25, " followed you\r\n                            ");
                            rowBuilder.CloseElement();
                            rowBuilder.AddMarkupContent(26, "\r\n                            ");
                            rowBuilder.OpenElement(27, "div");
                            rowBuilder.AddAttribute(28, "class", "notification-item__timespan");
                            rowBuilder.AddAttribute(29, CssScope);
                            rowBuilder.AddContent(30, GetTimePassed(notification.Created_at));
                            rowBuilder.CloseElement();
                            rowBuilder.CloseElement();
                        }));
                        feedBuilder.CloseComponent();
                    }

                    if(notification.Verb == "logpermissionsgranted")
                    {
                        feedBuilder.OpenComponent<NotificationRowItem>(31);
                        feedBuilder.AddAttribute(32, "Username", notification.Activities[0].Object);
                        feedBuilder.AddAttribute(33, "HighlightBackground", _notificationResult.Item2.Contains(notification.Id));
                        feedBuilder.AddAttribute(34, "OnClicked", EventCallback.Factory.Create(this, () => NavToUser(notification.Activities[0].Object)));
                        feedBuilder.AddAttribute(35, "ChildContent", (RenderFragment)(rowBuilder =>
                        {
                            rowBuilder.OpenElement(36, "div");
                            rowBuilder.AddAttribute(37, "class", "notification__message-container");
                            rowBuilder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavToUser(notification.Activities[0].Object)));
                            rowBuilder.AddAttribute(39, CssScope);
                            rowBuilder.OpenElement(40, "div");
                            rowBuilder.AddAttribute(41, "class", "notification__message");
                            rowBuilder.AddAttribute(42, CssScope);
                            rowBuilder.OpenElement(43, "span");
                            rowBuilder.AddAttribute(44, "style", "font-weight:700;");
                            rowBuilder.AddAttribute(45, CssScope);
                            rowBuilder.AddContent(46, notification.Activities[0].Object);
                            rowBuilder.CloseElement();
                            rowBuilder.AddMarkupContent(47, " is sharing logs\r\n                            ");
                            rowBuilder.CloseElement();
                            rowBuilder.AddMarkupContent(48, "\r\n                            ");
                            rowBuilder.OpenElement(49, "div");
                            rowBuilder.AddAttribute(50, "class", "notification-item__timespan");
                            rowBuilder.AddAttribute(51, CssScope);
                            rowBuilder.AddContent(52, GetTimePassed(notification.Created_at));
                            rowBuilder.CloseElement();
                            rowBuilder.CloseElement();
                        }));
                        feedBuilder.CloseComponent();
                    }

                    if(notification.Verb == "logpermissionsrevoked")
                    {
                        feedBuilder.OpenComponent<NotificationRowItem>(53);
                        feedBuilder.AddAttribute(54, "Username", notification.Activities[0].Object);
                        feedBuilder.AddAttribute(55, "HighlightBackground", _notificationResult.Item2.Contains(notification.Id));
                        feedBuilder.AddAttribute(56, "OnClicked", EventCallback.Factory.Create(this, () => NavToUser(notification.Activities[0].Object)));
                        feedBuilder.AddAttribute(57, "ChildContent", (RenderFragment)(rowBuilder =>
                        {
                            rowBuilder.OpenElement(58, "div");
                            rowBuilder.AddAttribute(59, "class", "notification__message-container");
                            rowBuilder.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavToUser(notification.Activities[0].Object)));
                            rowBuilder.AddAttribute(61, CssScope);
                            rowBuilder.OpenElement(62, "div");
                            rowBuilder.AddAttribute(63, "class", "notification__message");
                            rowBuilder.AddAttribute(64, CssScope);
                            rowBuilder.OpenElement(65, "span");
                            rowBuilder.AddAttribute(66, "style", "font-weight:700;");
                            rowBuilder.AddAttribute(67, CssScope);
                            rowBuilder.AddContent(68, notification.Activities[0].Object);
                            rowBuilder.CloseElement();
                            rowBuilder.AddMarkupContent(69, " stopped sharing logs\r\n                            ");
                            rowBuilder.CloseElement();
                            rowBuilder.AddMarkupContent(70, "\r\n                            ");
                            rowBuilder.OpenElement(71, "div");
                            rowBuilder.AddAttribute(72, "class", "notification-item__timespan");
                            rowBuilder.AddAttribute(73, CssScope);
                            rowBuilder.AddContent(74, GetTimePassed(notification.Created_at));
                            rowBuilder.CloseElement();
                            rowBuilder.CloseElement();
                        }));
                        feedBuilder.CloseComponent();
                    }

                    // Unlike the other rows, the tap handler sits on the inner message div, and
                    // the container also holds a download button next to the timestamp.
                    if(notification.Verb == "sharegrocery")
                    {
                        feedBuilder.OpenComponent<NotificationRowItem>(75);
                        feedBuilder.AddAttribute(76, "Username", notification.Activities[0].Object);
                        feedBuilder.AddAttribute(77, "HighlightBackground", _notificationResult.Item2.Contains(notification.Id));
                        feedBuilder.AddAttribute(78, "OnClicked", EventCallback.Factory.Create(this, () => NavToUser(notification.Activities[0].Object)));
                        feedBuilder.AddAttribute(79, "ChildContent", (RenderFragment)(rowBuilder =>
                        {
                            rowBuilder.OpenElement(80, "div");
                            rowBuilder.AddAttribute(81, "class", "notification__message-container");
                            rowBuilder.AddAttribute(82, CssScope);
                            rowBuilder.OpenElement(83, "div");
                            rowBuilder.AddAttribute(84, "class", "notification__message");
                            rowBuilder.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavToUser(notification.Activities[0].Object)));
                            rowBuilder.AddAttribute(86, CssScope);
                            rowBuilder.OpenElement(87, "span");
                            rowBuilder.AddAttribute(88, "style", "font-weight:700;");
                            rowBuilder.AddAttribute(89, CssScope);
                            rowBuilder.AddContent(90, notification.Activities[0].Object);
                            rowBuilder.CloseElement();
                            rowBuilder.AddMarkupContent(91, " shared groceries\r\n                            ");
                            rowBuilder.CloseElement();
                            rowBuilder.AddMarkupContent(92, "\r\n                            ");
                            rowBuilder.OpenElement(93, "div");
                            rowBuilder.AddAttribute(94, "class", "sharedgrocery__buttontime");
                            rowBuilder.AddAttribute(95, CssScope);
                            // While this group's list is being saved, the button becomes a spinner
                            // with no handler, which blocks a second save of the same group.
                            if(_idGettingDownloaded == notification.Id)
                            {
                                rowBuilder.AddMarkupContent(96, "<button class=\"notification__download-button\" b-cxay8pauqr><div class=\"spinner-border\" role=\"status\" style=\"border-width: 2px;\" b-cxay8pauqr></div></button>");
                            }
                            else
                            {
                                rowBuilder.OpenElement(97, "button");
                                rowBuilder.AddAttribute(98, "class", "notification__download-button");
                                rowBuilder.AddAttribute(99, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SaveGroceriesAsync(notification)));
                                rowBuilder.AddAttribute(100, CssScope);
                                rowBuilder.AddMarkupContent(101, "<span class=\"fas fa-download fa-2x\" b-cxay8pauqr></span>");
                                rowBuilder.CloseElement();
                            }
                            rowBuilder.OpenElement(102, "div");
                            rowBuilder.AddAttribute(103, "class", "notification-item__timespan");
                            rowBuilder.AddAttribute(104, CssScope);
                            rowBuilder.AddContent(105, GetTimePassed(notification.Created_at));
                            rowBuilder.CloseElement();
                            rowBuilder.CloseElement();
                            rowBuilder.CloseElement();
                        }));
                        feedBuilder.CloseComponent();
                    }
                }

                // Footer choice: an empty list shows "No notifications". Otherwise, when Item3
                // says nothing is left, "all caught up" shows. Otherwise the loader div with
                // _loaderId shows, which the scroll module watches.
                if(_notificationResult.Item1.Length == 0)
                {
                    feedBuilder.AddMarkupContent(106, "<div style=\"margin-top: 40px; color: var(--main-text); font-size: var(--lg-text); text-align: center; font-weight: bold;\" b-cxay8pauqr>No notifications</div>");
                }
                else if(_notificationResult.Item3)
                {
                    feedBuilder.AddMarkupContent(107, "<div style=\"margin-bottom: 50px; margin-top: 40px; color: var(--main-text); font-size: var(--lg-text); text-align: center; font-weight: bold;\" b-cxay8pauqr>Looks like you are all caught up!</div>");
                }
                else
                {
                    feedBuilder.OpenElement(108, "div");
                    feedBuilder.AddAttribute(109, "id", _loaderId);
                    feedBuilder.AddAttribute(110, "style", "display: flex; align-items: center; justify-content: center; background-color: var(--main); height: 3.5rem; margin-bottom: 4rem;");
                    feedBuilder.AddAttribute(111, CssScope);
                    feedBuilder.AddMarkupContent(112, "<div class=\"spinner-border\" role=\"status\" style=\"margin: 15px\" b-cxay8pauqr></div>");
                    feedBuilder.CloseElement();
                }
            }
            feedBuilder.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(113, "\r\n\r\n");
        builder.OpenComponent<NotificationPane>(114);
        builder.AddComponentReferenceCapture(115, value => _notification = (NotificationPane)value);
        builder.CloseComponent();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if(firstRender)
        {
            // Setup happens only on the first render, because the elements with _loaderId and
            // _feedId must already exist in the DOM.
            _scrollModule = await _jsRuntime.CreateScrollModule(_loaderId, _feedId);
            _jsRef = DotNetObjectReference.Create(this);
            await _scrollModule.SetupScrollHandler<HomeNotificationsPage>(_jsRef);
        }
    }

    private ValtaVanUser? _authInfo = null;

    protected override async Task OnInitializedAsync()
    {
        // The username is kept in _authInfo because every later fetch and every error log uses it.
        _authInfo = ClaimsExtensions.ToUser((await AuthenticationState).User.Claims);
        // False requests the first page instead of appending the next one, as
        // OnScrollNotificationFeed does with true.
        _notificationResult = await _stateService.GetNotificationsAsync(_jsRuntime, _authInfo.Username, false);
        // The subscription is made after the first result is set, so an event can only reload data
        // that the page has already shown once.
        _eventAggregator.Subscribe<NotificationItem>(OnNewNotification);
        // Clearing this flag lets the next render show the list and lets OnLoadMoreFeed start
        // paging.
        _loadingNotifications = false;
    }

    [JSInvokable]
    public async Task OnLoadMoreFeed()
    {
        if(_loadingNotifications)
        {
            return;
        }

        await OnScrollNotificationFeed();
    }

    private void Back()
    {
        _pageStackService.PopPage();
    }

    /// <summary>
    /// Order matters: the event subscription goes first, then the JavaScript scroll handler and
    /// module are released, then the .NET reference is released, so no callback reaches a
    /// half-disposed page. Null checks cover disposal before the first render ran.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        _eventAggregator.Unsubscribe<NotificationItem>(OnNewNotification);
        if(_scrollModule is not null)
        {
            await _scrollModule.DisposeScrollHandler();
            await _scrollModule.DisposeAsync();
            _scrollModule = null;
        }
        if(_jsRef is not null)
        {
            _jsRef.Dispose();
            _jsRef = null;
        }
    }

    /// <summary>
    /// Runs on each NotificationItem event. The cache is cleared so the fetch returns fresh data,
    /// and the re-render is marshalled through InvokeAsync because the event may arrive off the
    /// renderer's context. Any failure is logged with the same HttpException Trace rule as the
    /// error popup, not rethrown.
    /// </summary>
    private async void OnNewNotification(NotificationItem notification)
    {
        try
        {
            _stateService.ClearNotificationCache();
            _notificationResult = await _stateService.GetNotificationsAsync(_jsRuntime, _authInfo.Username, false);
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            var trace = ex is HttpException ? (ex as HttpException)!.Trace : ex.ToString();
            await _valtavanService.LogExceptionAsync(_authInfo.Username, trace);
        }
    }

    private string? _idGettingDownloaded = null;

    private NotificationPane _notification;
    private async Task SaveGroceriesAsync(NotificationGroup notificationGroup)
    {
        // Setting the id before the await lets the event's intermediate render show the spinner on
        // this row while the save runs.
        _idGettingDownloaded = notificationGroup.Id;
        // The first activity supplies the sharing user as Object and the list's key as Foreign_id.
        var result = await _valtavanService.SaveGroceryList(notificationGroup.Activities[0].Object, notificationGroup.Activities[0].Foreign_id);
        _idGettingDownloaded = null;
        // A false result is reported as a missing list in the notification pane for 2000, and the
        // user stays on this page. On success the Groceries tab opens on its overview.
        if(!result)
        {
            await _notification.ShowMessage("This list no longer exists", 2000);
            return;
        }

        _pageStackService.NavigateToPageOnSpecifiedTab<GroceriesOverview>(TabType.Groceries, null);
    }

    private async Task OnScrollNotificationFeed()
    {
        // Returns without waiting when every page is already loaded or this instance is already
        // fetching. The semaphore then serialises fetches that pass this check.
        if(_notificationResult.Item3 || _loadingNotificationFeed)
        {
            return;
        }

        await _semaphoreSlimNotificaitons.WaitAsync();
        _loadingNotificationFeed = true;

        try
        {
            // True asks the state service to add the next page, and the whole returned tuple
            // replaces the current result.
            _notificationResult = await _stateService.GetNotificationsAsync(_jsRuntime, _authInfo.Username, true);

            await InvokeAsync(StateHasChanged);
        }
        finally
        {
            // Released and the flag reset in finally, so a failed fetch does not block later
            // scrolls.
            _semaphoreSlimNotificaitons.Release();

            _loadingNotificationFeed = false;
        }
    }

    /// <summary>
    /// Turns a UTC timestamp into the largest whole unit that is at least 1. For example, 400 days
    /// gives 1y, 45 days gives 1mo, 10 days gives 1w, and 3 days gives 3d. Under a day, the Hours,
    /// Minutes and Seconds components are used, so 2h30m gives 2h and 45s gives 45s.
    /// </summary>
    private string GetTimePassed(DateTime createdAt)
    {
        // createdAt is compared with UtcNow, so it is assumed to be UTC. A future time gives
        // negative parts and falls through to a negative seconds value.
        var totalTimeSpan = DateTime.UtcNow - createdAt;
        var totalYears = totalTimeSpan.Days / 365;
        // Months use 30-day blocks, so 30 to 364 days read as 1mo to 12mo.
        var totalMonths = totalTimeSpan.Days / 30;
        var totalWeeks = totalTimeSpan.Days / 7;
        var totalDays = totalTimeSpan.Days;
        // Hours, Minutes and Seconds are the components within the day, not totals. They are only
        // reached when Days is 0, so they then equal the elapsed time.
        var totalHours = totalTimeSpan.Hours;
        var totalMinutes = totalTimeSpan.Minutes;
        var totalSeconds = totalTimeSpan.Seconds;

        if(totalYears > 0)
        {
            return $"{totalYears}y";
        }

        if(totalMonths > 0)
        {
            return $"{totalMonths}mo";
        }

        if(totalWeeks > 0)
        {
            return $"{totalWeeks}w";
        }

        if(totalDays > 0)
        {
            return $"{totalDays}d";
        }

        if(totalHours > 0)
        {
            return $"{totalHours}h";
        }

        if(totalMinutes > 0)
        {
            return $"{totalMinutes}m";
        }

        return $"{totalSeconds}s";
    }

    private void NavToUser(string username)
    {
        // The three false flags are passed as fixed values; the profile page is pushed onto the
        // current tab's page stack.
        var parameter = ProfilePage.GetParameters(username, false, false, false);
        _pageStackService.PushPage<ProfilePage>(parameter);
    }
}
