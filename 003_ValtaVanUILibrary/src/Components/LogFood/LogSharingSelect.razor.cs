/*
 * Lets the viewer choose whose food logs to view: their own, or those of any user who shares with
 * them. A check mark appears beside the currently selected username. Startup sets the layout's
 * ShowNav to false, reads the user from the authentication state and loads permissions, and a
 * spinner shows until both are set. Choosing a user closes the page by awaiting OnBack and
 * popping, and then sends the username and full name through OnChange. The Manage Sharing button
 * pushes the permissions editor, whose back action reloads the permissions here.
 */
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
    public class LogSharingSelect : ComponentBase
    {
        /// <summary>
        /// Added as an extra attribute on each element for the scoped styles. It must stay equal to
        /// the attribute text written into the literal markup strings below.
        /// </summary>
        private const string ScopeId = "b-y8efp2xasb";

        /// <summary>
        /// Cascaded from the layout; OnInitializedAsync writes ShowNav on it.
        /// </summary>
        [CascadingParameter] public MainLayout.MainLayoutWeb MainLayout { get; set; }
        [CascadingParameter] Task<AuthenticationState> AuthenticationState { get; set; }
        [Inject] IPageStackService _pageStackService { get; set; }
        [Inject] IFoodLoggerService _foodLoggerService { get; set; }
        [Parameter] public EventCallback OnBack { get; set; }
        /// <summary>
        /// Sent a (username, full name) pair after the page has closed.
        /// </summary>
        [Parameter] public EventCallback<(string, string)> OnChange { get; set; }
        /// <summary>
        /// Compared with each shown username to place the check mark. A value that matches none of
        /// them shows no mark.
        /// </summary>
        [Parameter] public string SelectedUsername { get; set; }

        /// <summary>
        /// Starts as true so that the first render shows a spinner instead of reading _userInfo and
        /// _userPermissions before they are set.
        /// </summary>
        private bool _logSharingLoading = true;
        private Authentication.ValtaVanUser _userInfo;
        private ValtaVan.Models.Permissions.LogPermissions _userPermissions;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<NavBackHeader>(0);
            builder.AddAttribute(1, "OnBack", EventCallback.Factory.Create(this, CloseLogSharing));
            builder.AddAttribute(2, "Title", "View Friends Logs");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)BuildSharingContent);
            builder.CloseComponent();
        }

        private void BuildSharingContent(RenderTreeBuilder builder)
        {
            if (_logSharingLoading)
            {
                builder.OpenComponent<Loading>(4);
                builder.CloseComponent();
                return;
            }

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "style", "padding-bottom: 4rem;");
            builder.AddAttribute(7, ScopeId);

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "log-permissions__section");
            builder.AddAttribute(10, "style", "border-top: none;");
            builder.AddAttribute(11, ScopeId);
            builder.AddMarkupContent(12, "<div class=\"log-permission__title title-font\" b-y8efp2xasb>My Logs</div>\r\n");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "log-permission__user");
            builder.AddAttribute(15, ScopeId);
            builder.OpenComponent<UsernameDisplay>(16);
            builder.AddAttribute(17, "FullName", _userInfo.FullName);
            builder.AddAttribute(18, "Username", _userInfo.Username);
            // UsernameDisplay hands back only the username, so the full name is added here from
            // the captured user.
            builder.AddAttribute(19, "OnUserClick", EventCallback.Factory.Create<string>(this, username => OnChangeUserSelection(username, _userInfo.FullName)));
            builder.CloseComponent();
            // The check mark goes after the display, inside the same row.
            if (SelectedUsername == _userInfo.Username)
            {
                builder.AddMarkupContent(20, "<span class=\"fas fa-circle-check fa-2x\" b-y8efp2xasb></span>");
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(21, "\r\n");

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "log-permissions__section");
            builder.AddAttribute(24, ScopeId);
            builder.AddMarkupContent(25, "<div class=\"log-permission__title title-font\" b-y8efp2xasb>Sharing With Me</div>");
            // Only users sharing with the viewer are listed here; the users the viewer shares with
            // appear only in the editor.
            if (_userPermissions.SelfPermissions.Count == 0)
            {
                builder.AddMarkupContent(26, "<div class=\"log-permissions__none\" b-y8efp2xasb>No one has shared their logs with you yet</div>");
            }
            else
            {
                foreach (var friend in _userPermissions.SelfPermissions)
                {
                    builder.OpenElement(27, "div");
                    builder.AddAttribute(28, "class", "log-permission__user");
                    builder.AddAttribute(29, ScopeId);
                    builder.OpenComponent<UsernameDisplay>(30);
                    builder.AddAttribute(31, "FullName", friend.FullName);
                    builder.AddAttribute(32, "Username", friend.Username);
                    // friend is a new variable on each pass, so each row reports its own full
                    // name.
                    builder.AddAttribute(33, "OnUserClick", EventCallback.Factory.Create<string>(this, username => OnChangeUserSelection(username, friend.FullName)));
                    builder.CloseComponent();
                    if (SelectedUsername == friend.Username)
                    {
                        builder.AddMarkupContent(34, "<span class=\"fas fa-circle-check fa-2x\" b-y8efp2xasb></span>");
                    }
                    builder.CloseElement();
                }
            }
            builder.CloseElement();

            builder.CloseElement();

            builder.AddMarkupContent(35, "\r\n");

            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "log-permissions__share-button-container");
            builder.AddAttribute(38, ScopeId);
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "log-permissions__share-button");
            // Opens the editor on top of this page, and this page stays on the stack underneath.
            builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenManageLogSharing));
            builder.AddAttribute(42, ScopeId);
            builder.AddContent(43, "Manage Sharing");
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            // This is set before any await, and nothing in this component sets it back.
            MainLayout.ShowNav = false;

            _userInfo = (await AuthenticationState).User.Claims.ToUser();
            _userPermissions = await _foodLoggerService.GetUserPermissions();

            // Cleared only after both loads have finished.
            _logSharingLoading = false;
        }

        /// <summary>
        /// Builds the parameter map for PushPage. The keys come from nameof, so they follow
        /// property renames.
        /// </summary>
        public static Dictionary<string, object> GetParameters(EventCallback onBack, EventCallback<(string, string)> onChange, string selectedUsername) =>
            new Dictionary<string, object>
            {
                { nameof(LogSharingSelect.OnBack), onBack },
                { nameof(LogSharingSelect.OnChange), onChange },
                { nameof(LogSharingSelect.SelectedUsername), selectedUsername }
            };

        /// <summary>
        /// Closes first and then reports the choice. For example, tapping a friend's row sends that
        /// friend's username together with the full name captured for that row.
        /// </summary>
        private async Task OnChangeUserSelection(string username, string fullName)
        {
            await CloseLogSharing();
            await OnChange.InvokeAsync((username, fullName));
        }

        /// <summary>
        /// Also wired to the header's back action, and that path closes the page without calling
        /// OnChange.
        /// </summary>
        private async Task CloseLogSharing()
        {
            await OnBack.InvokeAsync();
            _pageStackService.PopPage();
        }

        private void OpenManageLogSharing()
        {
            // OnManageSharingClose becomes the editor's OnBack, so it runs before the editor pops.
            var parameters = LogSharingEditPermissions.GetParameters(EventCallback.Factory.Create(this, OnManageSharingClose));
            _pageStackService.PushPage<LogSharingEditPermissions>(parameters);
        }

        /// <summary>
        /// Reloads because grants and removals in the editor can change SelfPermissions, and the
        /// spinner covers the content during the call.
        /// </summary>
        private async Task OnManageSharingClose()
        {
            _logSharingLoading = true;
            _userPermissions = await _foodLoggerService.GetUserPermissions();
            _logSharingLoading = false;
        }
    }
}
