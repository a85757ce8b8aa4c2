/*
 * Runs the bottom tab bar. A click maps a link key to a tab on the page stack service, whose
 * CurrentTab drives the highlighting. Each incoming NotificationItem lights a dot on Home unless
 * Home is the current tab. Both handlers are subscribed at init and must be removed in Dispose
 * (the markup declares IDisposable). Otherwise the shared services keep calling into a discarded
 * component.
 */
using ValtaVan.Models.Feed;
using ValtaVan.UILibrary.Authentication;
using ValtaVan.UILibrary.Extensions;
using ValtaVan.UILibrary.Services;
using ValtaVan.UILibrary.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace ValtaVan.UILibrary.Components.UI.Footer
{
    public partial class NavFooter
    {
		#region Injects

		[Inject]
		public IPageStackService _pageStackService { get; set; } = default!;

		[Inject]
		private IEventAggregator _eventAggregator { get; set; } = default!;

		#endregion Injects

		#region CascadingParam

		[CascadingParameter]
        private Task<AuthenticationState>? AuthenticationState { get; set; }

		#endregion CascadingParam

		#region Fields

		private const string Home = "home";
		private const string Search = "search";
		private const string Log = "log";
		private const string GroceriesLink = "lists";
		private const string ProfileLink = "profile";

        private bool _showNotification = false;
        private ValtaVanUser? _authInfo = null;

		#endregion Fields

		#region Init

        protected override async Task OnInitializedAsync()
        {
            // The cascading parameter is awaited without a null check, so the component must be
            // rendered under an authentication state provider.
            var authState = await AuthenticationState!;
            var user = authState.User;
            _authInfo = user.Claims.ToUser();

            _eventAggregator.Subscribe<NotificationItem>(OnNewNotification);
            _pageStackService.OnTabChanged += TabHasChanged;
        }

        #endregion Init

        #region Routes

        public async void TabHasChanged(UILibrary.Services.TabType tabType)
        {
            // The event may be raised outside the renderer's context, so the re-render goes
            // through InvokeAsync. The markup then re-reads CurrentTab to choose the highlights.
            await InvokeAsync(() => { StateHasChanged(); });
        }

        public async void OnNewNotification(NotificationItem notification)
        {
            // When Home is already current, the flag is left unchanged and nothing re-renders.
            if (_pageStackService.CurrentTab != TabType.Home)
            {
                _showNotification = true;
                await InvokeAsync(() => { StateHasChanged(); });
            }
        }

        public async Task HideHomeNotification()
        {
            _showNotification = false;
            await InvokeAsync(() => { StateHasChanged(); });
        }
        /// <summary>
        /// Any key not matched here, including Log, falls through to TabType.Log. Choosing Home
        /// also clears the notification dot.
        /// </summary>
        private void NavToPage(string href)
        {
            if (href == ProfileLink)
            {
                _pageStackService.CurrentTab = TabType.Profile;
            }
            else if (href == Home)
            {
                _pageStackService.CurrentTab = TabType.Home;
                _showNotification = false;
            }
            else if (href == GroceriesLink)
            {
                _pageStackService.CurrentTab = TabType.Groceries;
            }
            else if(href == Search)
            {
                _pageStackService.CurrentTab = TabType.Search;
            }
            else
            {
                _pageStackService.CurrentTab = TabType.Log;
            }

            // Runs only after CurrentTab has been set, and receives the newly chosen tab.
            _pageStackService.SetDefaults(_pageStackService.CurrentTab);
        }

        #endregion Routes

        #region IDispose

        public void Dispose()
        {
            _pageStackService.OnTabChanged -= TabHasChanged;
            _eventAggregator.Unsubscribe<NotificationItem>(OnNewNotification);
        }

        #endregion IDispose
    }
}
