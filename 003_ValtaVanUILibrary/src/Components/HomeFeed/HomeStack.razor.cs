/*
 * Hosts the signed-in shell at the root route. Five page-stack containers, one per tab, stay
 * rendered and only the active one is unhidden, so each tab keeps its own page stack. On
 * initialization it reads the user from the auth claims, opens the notification stream with a JS
 * reference to itself, and seeds the Log and Home stacks. After the first render it awaits the
 * sync task that sign-in stored on the messenger, sends an outdated app to the version page, and
 * flags unseen notifications. Tab changes arrive through OnTabChanged, and Dispose detaches that
 * handler and the JS reference.
 */
using ValtaVan.Models;
using ValtaVan.Models.Feed;
using ValtaVan.Models.Hash;
using ValtaVan.Models.Version;
using ValtaVan.UILibrary.Adapters;
using ValtaVan.UILibrary.Authentication;
using ValtaVan.UILibrary.Components.Groceries;
using ValtaVan.UILibrary.Components.LogFood;
using ValtaVan.UILibrary.Components.Search;
using ValtaVan.UILibrary.Components.UI;
using ValtaVan.UILibrary.Extensions;
using ValtaVan.UILibrary.Services;
using ValtaVan.UILibrary.Services.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using ValtaVan.UILibrary.Components.Profile;

namespace ValtaVan.UILibrary.Components.HomeFeed
{
    [Authorize]
    [Route("/")]
    public class HomeStack : ComponentBase, IDisposable
    {
        [CascadingParameter] private Task<AuthenticationState> AuthenticationState { get; set; }
        [Inject] private IJSRuntime _jsRuntime { get; set; }
        [Inject] private MauiMessenger _mauiMessenger { get; set; }
        [Inject] private NavigationManager _navManager { get; set; }
        private ValtaVanUser _authInfo;
        [Inject] private IEventAggregator _eventAggregator { get; set; }
        [Inject] private IAuthService _authService { get; set; }
        [Inject] private IPageStackService _pageStackService { get; set; }
        /// <summary>
        /// Starts on Home; only the container whose TabType equals this value is unhidden.
        /// </summary>
        private TabType _tabType = TabType.Home;
        /// <summary>
        /// Handed to the JS stream so script can call OnNotificationEvent; released in Dispose.
        /// </summary>
        private DotNetObjectReference<HomeStack> _jsRef;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // The hidden attribute toggles visibility instead of removing the element, so inactive
            // containers and their page state stay alive.
            builder.AddAttribute(1, "hidden", _tabType != TabType.Home);
            builder.OpenComponent<PageStackContainer>(2);
            builder.AddAttribute(3, "TabType", TabType.Home);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(4, "\r\n");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "hidden", _tabType != TabType.Search);
            builder.OpenComponent<PageStackContainer>(7);
            builder.AddAttribute(8, "TabType", TabType.Search);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(9, "\r\n");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "hidden", _tabType != TabType.Log);
            builder.OpenComponent<PageStackContainer>(12);
            builder.AddAttribute(13, "TabType", TabType.Log);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(14, "\r\n");

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "hidden", _tabType != TabType.Groceries);
            builder.OpenComponent<PageStackContainer>(17);
            builder.AddAttribute(18, "TabType", TabType.Groceries);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(19, "\r\n");

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "hidden", _tabType != TabType.Profile);
            builder.OpenComponent<PageStackContainer>(22);
            builder.AddAttribute(23, "TabType", TabType.Profile);
            builder.CloseComponent();
            builder.CloseElement();
        }

        // Called everytime browser home page is reloaded
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Waits for the data sync started at sign-in; a null result skips both the version
                // check and the notification check.
                TimestampAndVersion timestampAndVersion = await _mauiMessenger.TimestampTask;

                if (timestampAndVersion is null)
                {
                    return;
                }

                // verify app version
                MauiVersionNumber currentVersion = _mauiMessenger.GetLocalMauiVersion();
                // The local platform decides which required version applies: iOS is checked
                // against IosVersion and any other platform against AndroidVersion, using only
                // major and minor.
                if (currentVersion.PlatformType == PlatformType.iOS
                    ? !currentVersion.IsGreaterThanOrEqualTo(timestampAndVersion.IosVersion.Major, timestampAndVersion.IosVersion.Minor)
                    : !currentVersion.IsGreaterThanOrEqualTo(timestampAndVersion.AndroidVersion.Major, timestampAndVersion.AndroidVersion.Minor))
                {
                    // Returning here also skips the notification check, so an outdated client does
                    // not fetch the feed in this method.
                    _navManager.NavigateTo("outdated/version", false);
                    return;
                }

                // if user has unseen notifications
                NotificationGroup[] notifications = await GetStreamAdapter.GetNotificationFeed(_jsRuntime, _authInfo.Username, 20, "", false);
                // One unseen group in the fetched page is enough to set the flag; a feed where
                // every group is seen leaves the flag as it was rather than clearing it.
                bool hasUnseen = notifications.Any(n => n.Is_seen == false);
                if (hasUnseen)
                {
                    _eventAggregator.SetHasUnseenNotifications(true);
                    // A null item is published as a bare signal, so NotificationItem subscribers
                    // must accept a null payload.
                    await _eventAggregator.PublishAsync<NotificationItem>(null);
                }
            }
        }

        protected override async Task OnInitializedAsync()
        {
            // The username and stream token used below both come from the claims of the cascaded
            // authentication state.
            _authInfo = (await AuthenticationState).User.Claims.ToUser();
            _jsRef = DotNetObjectReference.Create(this);
            // The JS side receives _jsRef here, which is how later stream events reach
            // OnNotificationEvent.
            await GetStreamAdapter.InitializeAsync(_jsRuntime, _jsRef, _authInfo.Username, _authInfo.StreamToken);

            _pageStackService.Initialize(_authInfo.Username);
            // Subscribed here and removed in Dispose, so the service stops calling into this
            // component once it is disposed.
            _pageStackService.OnTabChanged += OnTabChange;
            // Only Log and Home get a root page up front; the Search, Groceries and Profile stacks
            // get no page here.
            _pageStackService.PushPageOnSpecificStack<LogPage>(TabType.Log);
            _pageStackService.PushPageOnSpecificStack<HomeLandingPage>(TabType.Home);
        }

        /// <summary>
        /// Called from JS with a JSON array of notification items. Blank input, a null result or an
        /// empty array is ignored, and of a non-empty array only the first item is published, so
        /// three items still cause one publish.
        /// </summary>
        [JSInvokable]
        public async Task OnNotificationEvent(string data)
        {
            if (string.IsNullOrWhiteSpace(data))
            {
                return;
            }

            IReadOnlyList<NotificationItem> notifications = JsonConvert.DeserializeObject<IReadOnlyList<NotificationItem>>(data);
            if (notifications != null && notifications.Count > 0)
            {
                _eventAggregator.SetHasUnseenNotifications(true);
                await _eventAggregator.PublishAsync(notifications[0]);
            }
        }

        private async void OnTabChange(TabType tabType)
        {
            // Choosing the tab already shown resets it: its stack goes to that tab's root page,
            // and Profile passes parameters built from the signed-in username.
            if (_tabType == tabType)
            {
                switch (tabType)
                {
                    case TabType.Home:
                        _pageStackService.NavigateToPageOnSpecifiedTab<HomeLandingPage>(tabType);
                        break;
                    case TabType.Search:
                        _pageStackService.NavigateToPageOnSpecifiedTab<SearchPage>(tabType);
                        break;
                    case TabType.Log:
                        _pageStackService.NavigateToPageOnSpecifiedTab<LogPage>(tabType);
                        break;
                    case TabType.Groceries:
                        _pageStackService.NavigateToPageOnSpecifiedTab<GroceriesOverview>(tabType);
                        break;
                    case TabType.Profile:
                        Dictionary<string, object> para = ProfilePage.GetParameters(_authInfo.Username);
                        _pageStackService.NavigateToPageOnSpecifiedTab<ProfilePage>(tabType, para);
                        break;
                }
            }
            else
            {
                // Choosing a different tab only changes _tabType and re-renders; InvokeAsync runs
                // StateHasChanged on the renderer's context, because the event can be raised from
                // outside it.
                _tabType = tabType;
                await InvokeAsync(StateHasChanged);
            }
        }

        public void Dispose()
        {
            // Detaching the handler stops the page stack service from calling back into this
            // component after disposal.
            _pageStackService.OnTabChanged -= OnTabChange;
            _jsRef?.Dispose();
        }
    }
}
