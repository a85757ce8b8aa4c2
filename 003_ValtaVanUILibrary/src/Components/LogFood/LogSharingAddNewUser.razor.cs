/*
 * Searches users by name prefix and lets the viewer pick one to share logs with, as a page shown
 * through the page stack. On start it reads the signed-in user from the cascaded authentication
 * state and loads their log permissions. Each keystroke stores the text and queries the user
 * service, dropping the signed-in user and anyone already granted, and only the response for the
 * latest text updates the list. Picking a user pops this page and then passes the username to the
 * OnChange callback, which the caller fills through GetParameters. The render tree wraps the
 * search box and then a spinner, an empty-state message or the result list inside a back header.
 */
using ValtaVan.Models.User;
using ValtaVan.UILibrary.Components.UI;
using ValtaVan.UILibrary.Components.UI.Header;
using ValtaVan.UILibrary.Extensions;
using ValtaVan.UILibrary.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ValtaVan.UILibrary.Components.LogFood
{
    public class LogSharingAddNewUser : ComponentBase
    {
        /// <summary>
        /// Added as an extra attribute on each element so that styles scoped to this component
        /// match. It must stay equal to the attribute text written into the literal markup strings
        /// below, or those elements lose their styling.
        /// </summary>
        private const string ScopeId = "b-tqt01g3p6k";

        [CascadingParameter] Task<AuthenticationState> AuthenticationState { get; set; }
        [Inject] IPageStackService _pageStackService { get; set; }
        [Inject] IGlobalUsersService _globalUsersService { get; set; }
        [Inject] IFoodLoggerService _foodLoggerService { get; set; }
        /// <summary>
        /// Receives the chosen username only after this page has been popped. GetParameters is how
        /// callers fill it when they push this page.
        /// </summary>
        [Parameter] public EventCallback<string> OnChange { get; set; }

        /// <summary>
        /// Both fields are filled in OnInitializedAsync and read by the filter, which excludes this
        /// user and everyone in the granted list.
        /// </summary>
        private Authentication.ValtaVanUser _userInfo;
        private ValtaVan.Models.Permissions.LogPermissions _userPermissions;

        /// <summary>
        /// Decides which block renders: empty text shows the prompt and the placeholder, and any
        /// other text shows the clear button.
        /// </summary>
        private string _searchText = string.Empty;
        private IReadOnlyList<ValtaVan.Models.User.UserResult> _filteredUsernames = Array.Empty<ValtaVan.Models.User.UserResult>();
        /// <summary>
        /// True while a lookup is outstanding; while it is set, a spinner replaces the result area.
        /// </summary>
        private bool _searchLoading = false;

        /// <summary>
        /// The integer arguments here and below are sequence numbers the renderer uses to match
        /// output between renders. Each call site keeps its own fixed value, so edits must not
        /// renumber them or compute them.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<NavBackHeader>(0);
            builder.AddAttribute(1, "OnBack", EventCallback.Factory.Create(this, CloseAddNewUser));
            builder.AddAttribute(2, "Title", "Share Logs With Friends");
            // The search UI is passed as the header's child content, so the header decides where
            // it appears.
            builder.AddAttribute(3, "ChildContent", (RenderFragment)BuildSearchContent);
            builder.CloseComponent();
        }

        private void BuildSearchContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "search-header");
            builder.AddAttribute(6, ScopeId);
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "search");
            builder.AddAttribute(9, ScopeId);
            builder.AddMarkupContent(10, "<div class=\"search__symbol\" b-tqt01g3p6k><span class=\"fas fa-magnifying-glass fa-2x\" b-tqt01g3p6k></span></div>\r\n");
            builder.OpenElement(11, "input");
            builder.AddAttribute(12, "type", "search");
            builder.AddAttribute(13, "placeholder", "Search users");
            // oninput fires on each keystroke and runs the lookup. The onchange binder below
            // writes _searchText only when the box commits, and by then FilterResults has already
            // stored the same text.
            builder.AddAttribute(14, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => FilterResults(e)));
            builder.AddAttribute(15, "value", BindConverter.FormatValue(_searchText));
            builder.AddAttribute(16, "onchange", EventCallback.Factory.CreateBinder(this, value => _searchText = value, _searchText));
            // Pairs the value attribute with the binder above, which gives the box two-way binding
            // to _searchText.
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(17, ScopeId);
            builder.CloseElement();

            // The clear button appears only when there is text; otherwise an empty placeholder div
            // takes its place.
            if (_searchText.Length > 0)
            {
                builder.OpenElement(18, "button");
                builder.AddAttribute(19, "class", "search__x");
                builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearSearch));
                builder.AddAttribute(21, ScopeId);
                builder.AddMarkupContent(22, "<span class=\"fas fa-xmark fa-2x\" b-tqt01g3p6k></span>");
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(23, "<div class=\"search__placeholder\" b-tqt01g3p6k></div>");
            }

            builder.CloseElement();
            builder.CloseElement();

            if (_searchLoading)
            {
                builder.OpenElement(24, "div");
                // The spinner sits lower when the text is only spaces. For example, "  " trims to
                // length 0 and gets 10rem, while "ab" gets 5rem.
                builder.AddAttribute(25, "style", _searchText.Trim().Length == 0 ? "margin-top: 10rem;" : "margin-top: 5rem;");
                builder.AddAttribute(26, ScopeId);
                builder.OpenComponent<Loading>(27);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else if (_filteredUsernames.Count == 0 && _searchText.Length == 0)
            {
                builder.AddMarkupContent(28, "<div class=\"no-results\" b-tqt01g3p6k>Enter username to see search results</div>");
            }
            else if (_filteredUsernames.Count == 0)
            {
                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "no-results");
                builder.AddAttribute(31, ScopeId);
                builder.AddContent(32, "No results found for \"");
                builder.AddContent(33, _searchText);
                builder.AddContent(34, "\"");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(35, "div");
                builder.AddAttribute(36, "class", "usernames");
                builder.AddAttribute(37, ScopeId);
                // Each result is a UsernameDisplay whose click passes its username to
                // GrantUserLogPermissions.
                foreach (var user in _filteredUsernames)
                {
                    builder.OpenComponent<UsernameDisplay>(38);
                    builder.AddAttribute(39, "FullName", user.FullName);
                    builder.AddAttribute(40, "Username", user.Username);
                    builder.AddAttribute(41, "OnUserClick", EventCallback.Factory.Create<string>(this, GrantUserLogPermissions));
                    builder.CloseComponent();
                }
                builder.CloseElement();
            }
        }

        protected override async Task OnInitializedAsync() 
        {
            // ToUser builds the user from the claims, and its Username is what the filter removes
            // from the results.
            _userInfo = (await AuthenticationState).User.Claims.ToUser();
            _userPermissions = await _foodLoggerService.GetUserPermissions();
        }

        /// <summary>
        /// Builds the parameter map for PushPage. The key comes from nameof, so it follows any
        /// rename of OnChange.
        /// </summary>
        public static Dictionary<string, object> GetParameters(EventCallback<string> onChange) =>
            new Dictionary<string, object>
            {
                { nameof(LogSharingAddNewUser.OnChange), onChange }
            };

        /// <summary>
        /// Pops this page first and then hands the username to the caller, whose handler does the
        /// actual granting.
        /// </summary>
        private async Task GrantUserLogPermissions(string username)
        {
            CloseAddNewUser();
            await OnChange.InvokeAsync(username);
        }

        /// <summary>
        /// Also wired to the header's back action, so going back closes the page without calling
        /// OnChange.
        /// </summary>
        private void CloseAddNewUser()
        {
            _pageStackService.PopPage();
        }

        private async Task FilterResults(ChangeEventArgs e)
        {
            // Stores the text before the lookup so that the render and the stale-response check
            // both see the newest value.
            _searchText = e.Value.ToString();

            await FilterResults();
        }

        private async Task FilterResults()
        {
            // Empty text clears the results and the loading flag without calling the service. A
            // lookup still running for older text is then discarded by the check below.
            if (string.IsNullOrEmpty(_searchText))
            {
                _filteredUsernames = Array.Empty<ValtaVan.Models.User.UserResult>();
                _searchLoading = false;
                return;
            }

            _searchLoading = true;

            // A lookup for text that has since changed is dropped, so only the latest one shows.
            var searchText = _searchText;
            // Removes the signed-in user and every username already in GrantedPermissions. For
            // example, a search for "an" that returns ann, andy and the viewer's own name, with
            // ann already granted, leaves only andy.
            var filteredUsernames = (await _globalUsersService.GetUsersStartWithAsync(searchText)).Where(u => u.Username != _userInfo.Username && !_userPermissions.GrantedPermissions.Any(gp => gp.Username == u.Username)).ToArray();
            // On a stale response, _searchLoading stays as the newer call set it.
            if (searchText != _searchText) return;

            _filteredUsernames = filteredUsernames;
            _searchLoading = false;
        }

        /// <summary>
        /// Resets the same state as the empty-text path in FilterResults. Any lookup still running
        /// is then discarded because its text no longer matches.
        /// </summary>
        private void ClearSearch()
        {
            _filteredUsernames = Array.Empty<ValtaVan.Models.User.UserResult>();
            _searchText = string.Empty;
            _searchLoading = false;
        }
    }
}
