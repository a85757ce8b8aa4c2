/*
 * Shows and edits both sides of log sharing: the users the viewer shares logs with, and the users
 * who share with the viewer. Permissions load once at start. Each grant or removal calls the food
 * logger service, whose returned permissions object replaces the whole state, while a flag for
 * that section shows a spinner during the call. Adding a user pushes the search page with a
 * callback that does the grant after that page pops. Going back first awaits the OnBack callback
 * and then pops this page.
 */
using ValtaVan.UILibrary.Components.UI;
using ValtaVan.UILibrary.Components.UI.Header;
using ValtaVan.UILibrary.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ValtaVan.UILibrary.Components.LogFood
{
    public class LogSharingEditPermissions : ComponentBase
    {
        /// <summary>
        /// Added as an extra attribute on each element for the scoped styles. It must stay equal to
        /// the attribute text written into the literal markup strings below.
        /// </summary>
        private const string ScopeId = "b-parw8abf3z";

        /// <summary>
        /// Awaited before this page pops. GetParameters is how a caller supplies it.
        /// </summary>
        [Parameter] public EventCallback OnBack { get; set; }
        [Inject] IPageStackService _pageStackService { get; set; }
        [Inject] IFoodLoggerService _foodLoggerService { get; set; }

        /// <summary>
        /// There is one flag per section, so a change in one list shows a spinner there while the
        /// other list stays visible.
        /// </summary>
        private bool _loadingGrantingPermissions = false;
        private bool _loadingMyPermissions = false;
        /// <summary>
        /// Null until the first load finishes, and while it is null the content renders only a
        /// spinner. After that, each service call swaps in a new object.
        /// </summary>
        private ValtaVan.Models.Permissions.LogPermissions _userPermissions;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The numeric arguments are fixed sequence numbers that the renderer uses to match
            // output between renders, so each call site keeps its own value.
            builder.OpenComponent<NavBackHeader>(0);
            builder.AddAttribute(1, "OnBack", EventCallback.Factory.Create(this, CloseManagePermissions));
            builder.AddAttribute(2, "Title", "Manage Sharing");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)BuildPermissionsContent);
            builder.CloseComponent();
        }

        private void BuildPermissionsContent(RenderTreeBuilder builder)
        {
            // This spinner has its own sequence number because it replaces the whole content
            // rather than one section.
            if (_userPermissions == null)
            {
                builder.OpenComponent<Loading>(55);
                builder.CloseComponent();
                return;
            }

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "style", "padding-bottom: 4rem;");
            builder.AddAttribute(6, ScopeId);

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "log-permissions__section");
            builder.AddAttribute(9, "style", "border-top: none;");
            builder.AddAttribute(10, ScopeId);
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "title-container");
            builder.AddAttribute(13, ScopeId);
            builder.AddMarkupContent(14, "<div class=\"log-permission__title title-font\" b-parw8abf3z>Sharing My Logs With</div>\r\n");
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "share-with-friends-button");
            // Pushes the search page on top of this one.
            builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenSharingAddNewUser));
            builder.AddAttribute(18, ScopeId);
            builder.AddMarkupContent(19, "<span class=\"fas fa-user fa-lg\" style=\"padding-right: 5px;\" b-parw8abf3z></span>Share Logs");
            builder.CloseElement();
            builder.CloseElement();

            // While a grant or removal for this section runs, the spinner replaces both the list
            // and the empty message.
            if (_loadingGrantingPermissions)
            {
                builder.OpenComponent<Loading>(20);
                builder.CloseComponent();
            }
            else if (_userPermissions.GrantedPermissions.Count == 0)
            {
                builder.AddMarkupContent(21, "<div class=\"log-permissions__none\" b-parw8abf3z>You aren't sharing your logs with anyone</div>");
            }
            else
            {
                // Each row shows the user with clicks disabled, followed by a minus icon that
                // removes that user's permission.
                foreach (var friend in _userPermissions.GrantedPermissions)
                {
                    builder.OpenElement(22, "div");
                    builder.AddAttribute(23, "class", "log-permission__user");
                    builder.AddAttribute(24, ScopeId);
                    builder.OpenComponent<UsernameDisplay>(25);
                    builder.AddAttribute(26, "FullName", friend.FullName);
                    builder.AddAttribute(27, "Username", friend.Username);
                    builder.AddAttribute(28, "NoClickEvent", true);
                    builder.CloseComponent();
                    builder.AddMarkupContent(29, "\r\n");
                    builder.OpenElement(30, "div");
                    builder.AddAttribute(31, "style", "color: var(--main2-text);");
                    // The lambda captures the loop variable. In C# each foreach pass gets a new
                    // variable, so every icon removes its own row's user.
                    builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveGrantedUserLogPermissions(friend.Username)));
                    builder.AddAttribute(33, ScopeId);
                    builder.AddMarkupContent(34, "<span class=\"fas fa-circle-minus fa-2x\" b-parw8abf3z></span>");
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            builder.CloseElement();

            builder.AddMarkupContent(35, "\r\n");

            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "log-permissions__section");
            builder.AddAttribute(38, ScopeId);
            builder.AddMarkupContent(39, "<div class=\"log-permission__title title-font\" b-parw8abf3z>Sharing With Me</div>");

            // Same layout as the section above, but for users sharing with the viewer, with its
            // own flag and service call.
            if (_loadingMyPermissions)
            {
                builder.OpenComponent<Loading>(40);
                builder.CloseComponent();
            }
            else if (_userPermissions.SelfPermissions.Count == 0)
            {
                builder.AddMarkupContent(41, "<div class=\"log-permissions__none\" b-parw8abf3z>No one has shared their logs with you yet</div>");
            }
            else
            {
                foreach (var friend in _userPermissions.SelfPermissions)
                {
                    builder.OpenElement(42, "div");
                    builder.AddAttribute(43, "class", "log-permission__user");
                    builder.AddAttribute(44, ScopeId);
                    builder.OpenComponent<UsernameDisplay>(45);
                    builder.AddAttribute(46, "FullName", friend.FullName);
                    builder.AddAttribute(47, "Username", friend.Username);
                    builder.AddAttribute(48, "NoClickEvent", true);
                    builder.CloseComponent();
                    builder.AddMarkupContent(49, "\r\n");
                    builder.OpenElement(50, "div");
                    builder.AddAttribute(51, "style", "color: var(--main2-text);");
                    // Removes a permission someone else granted to the viewer, using a different
                    // service call from the granted section.
                    builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveMyUserLogPermissions(friend.Username)));
                    builder.AddAttribute(53, ScopeId);
                    builder.AddMarkupContent(54, "<span class=\"fas fa-circle-minus fa-2x\" b-parw8abf3z></span>");
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// This load is the only place before any user action that sets _userPermissions; until it
        /// returns, the content is a spinner.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            _userPermissions = await _foodLoggerService.GetUserPermissions();
        }

        public static Dictionary<string, object> GetParameters(EventCallback onBack) =>
            new Dictionary<string, object>
            {
                { nameof(LogSharingEditPermissions.OnBack), onBack}
            };

        /// <summary>
        /// The caller's OnBack runs to completion before the pop, so a caller that reloads data
        /// does so while this page is still on the stack.
        /// </summary>
        private async Task CloseManagePermissions()
        {
            await OnBack.InvokeAsync();
            _pageStackService.PopPage();
        }

        /// <summary>
        /// Sets the flag, awaits the service, then clears it. As an async event handler, the
        /// component renders once when the call yields, which shows the spinner, and again when it
        /// finishes, which shows the returned permissions.
        /// </summary>
        private async Task RemoveGrantedUserLogPermissions(string username)
        {
            _loadingGrantingPermissions = true;
            _userPermissions = await _foodLoggerService.RemoveGrantedUserPermission(username);
            _loadingGrantingPermissions = false;
        }

        /// <summary>
        /// Same pattern as above, for the Sharing With Me section.
        /// </summary>
        private async Task RemoveMyUserLogPermissions(string username)
        {
            _loadingMyPermissions = true;
            _userPermissions = await _foodLoggerService.RemoveMyUserPermission(username);
            _loadingMyPermissions = false;
        }

        private void OpenSharingAddNewUser()
        {
            // The callback's receiver is this component, so this page re-renders with the new
            // grant once OnGrantNewUser completes.
            var parameters = LogSharingAddNewUser.GetParameters(EventCallback.Factory.Create<string>(this, OnGrantNewUser));
            _pageStackService.PushPage<LogSharingAddNewUser>(parameters);
        }

        /// <summary>
        /// Runs after the search page has popped. The granted section shows a spinner while
        /// GrantUserPermission returns the updated permissions.
        /// </summary>
        private async Task OnGrantNewUser(string username)
        {
            _loadingGrantingPermissions = true;
            _userPermissions = await _foodLoggerService.GrantUserPermission(username);
            _loadingGrantingPermissions = false;
        }
    }
}
