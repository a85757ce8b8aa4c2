/*
 * Loads two lists of user names for Username, the accounts it follows and the accounts following
 * it, and tracks which of the two tabs is shown. OnInitializedAsync fetches both lists and then
 * clears the loading flag. GetParameters builds the parameter set for opening this page, and
 * NavBackwards leaves it by popping the page stack.
 */
namespace ValtaVan.UILibrary.Components.Profile
{
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Authorization;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.JSInterop;

    using Blazored.LocalStorage;

    using ValtaVan.UILibrary.Components.MainLayout;
    using ValtaVan.UILibrary.Models;
    using ValtaVan.UILibrary.Services.Interfaces;
    using ValtaVan.Models.Extensions;
    using ValtaVan.UILibrary.Adapters;
    using ValtaVan.UILibrary.Components.UI;

    public partial class FollowersFollowingPage : ComponentBase
    {
        [Inject] private IGetStreamService _getStreamService { get; set; } = null!;
        [Inject] private IPageStackService _pageStackService { get; set; } = null!;

        [CascadingParameter] public MainLayoutWeb? WebLayout { get; set; }
        [Parameter] public string Username { get; set; } = null!;
        [Parameter] public bool FollowingTabSelected { get; set; }

        private bool _isLoading = true;

        private string?[] _following = Array.Empty<string?>();
        private string?[] _followers = Array.Empty<string?>();

        protected override async Task OnInitializedAsync()
        {
            // The calls are awaited one after the other with a second argument of 0, so _isLoading
            // stays true until both lists have arrived.
            _following = await _getStreamService.GetFollowingAsync(Username, 0);
            _followers = await _getStreamService.GetFollowersAsync(Username, 0);

            _isLoading = false;
        }

        /// <summary>
        /// Keys come from nameof, so they always match the parameter property names the renderer
        /// assigns.
        /// </summary>
        public static Dictionary<string, object?> GetParameters(string username, bool followingTabSelected) =>
            new()
            {
                { nameof(Username), username },
                { nameof(FollowingTabSelected), followingTabSelected }
            };

        private void NavBackwards()
        {
            _pageStackService.PopPage();
        }

        private void FollowingSelected()
        {
            // The tab is switched by writing the parameter itself; if the parent re-renders and
            // passes parameters again, this value is overwritten.
            FollowingTabSelected = true;
        }

        private void FollowersSelected()
        {
            FollowingTabSelected = false;
        }
    }
}
