/*
 * Renders an authorized settings screen by hand through RenderTreeBuilder: a back button, buttons
 * that open support email drafts, a logout button, an expandable advanced section that offers
 * account deletion, and a footer with the app version and contact address. Initialization turns on
 * the layout's navigation and reads the local app version from MauiMessenger for the footer.
 * Clicks go to injected services: the page stack to go back, MauiMessenger to open an email draft,
 * and the user management, auth and state provider services to delete the account and log out.
 * Account deletion goes through a DeleteAccountModal whose instance is captured while rendering
 * and opened from the delete button.
 */
using Blazored.LocalStorage;
using ValtaVan.Models;
using ValtaVan.UILibrary.Authentication;
using ValtaVan.UILibrary.Services.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ValtaVan.UILibrary.Adapters;
using System.Linq;
using ValtaVan.UILibrary.Components.UI;
using ValtaVan.UILibrary.Components.MainLayout;
using System.Security.Claims;

namespace ValtaVan.UILibrary.Components.Profile
{
    /// <summary>
    /// The Authorize attribute restricts the page to authenticated users wherever routing enforces
    /// authorization, so the cascaded authentication state is expected to hold a signed-in user.
    /// </summary>
    [Authorize]
    public class SettingsPage : ComponentBase
    {
        /// <summary>
        /// This scope attribute is written on every element so that styles isolated to this
        /// component apply to them; it must equal the attribute literal inside the raw markup
        /// strings below, or those elements lose their styling.
        /// </summary>
        private const string CssScope = "b-atv7q5rk37";
        private const string NormalButtonClass = "container__normal-button";
        private const string SupportEmail = "support@mealtracker.example";

        /// <summary>
        /// Starts false, and the advanced link only ever sets it to true, so after one click the
        /// delete button replaces the link for the rest of this component's life.
        /// </summary>
        private bool _advancedIsExpanded;
        private string _notification;
        /// <summary>
        /// Holds major.minor text for the footer and stays null until initialization finishes,
        /// which keeps the version block out of any render that happens earlier.
        /// </summary>
        private string _mauiVerisonNumber;

        /// <summary>
        /// Supplied by the enclosing layout; initialization dereferences it, so the page must
        /// render inside that layout.
        /// </summary>
        [CascadingParameter]
        public MainLayoutWeb WebLayout { get; set; }
        [CascadingParameter]
        private Task<AuthenticationState> AuthenticationState { get; set; }

        [Inject]
        private IUserManagementService _userManagementService { get; set; }
        [Inject]
        private MauiMessenger _mauiMessenger { get; set; }
        [Inject]
        private CustomStateProvider _stateProvider { get; set; }
        [Inject]
        private IAuthService _authService { get; set; }
        [Inject]
        private IPageStackService _pageStackService { get; set; }
        /// <summary>
        /// The reference capture in the render tree assigns this after the first render; the button
        /// that opens it only appears after a later click, so it is set by then.
        /// </summary>
        protected DeleteAccountModal DeleteAccountConfirmation { get; set; }

        /// <summary>
        /// Each sequence number is tied to one source position and compared between renders when
        /// diffing, so any new element needs its own fresh number rather than a shift of the
        /// existing ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (_notification != null)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "settings-notification");
                builder.AddAttribute(2, CssScope);
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "style", "height: 3.5rem; display: flex; align-items: center; background-color: var(--main-outline); color: var(--main-text); padding: 10px; margin: 0 10px; font-weight: 500; font-size: var(--md-text); border-radius: 15px; border: 1px solid var(--main-outline);");
                builder.AddAttribute(5, CssScope);
                builder.AddContent(6, _notification);
                builder.CloseElement();
                builder.CloseElement();
            }

            // Header with back navigation
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "header");
            builder.AddAttribute(9, CssScope);
            builder.OpenElement(10, "button");
            builder.AddAttribute(11, "class", "back-button");
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateBackwards));
            builder.AddAttribute(13, CssScope);
            builder.AddMarkupContent(14, "<span class=\"fas fa-angle-left fa-lg\" b-atv7q5rk37></span>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(15, "\r\n");

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "style", "display: flex; flex-direction: column; justify-content: space-between; height: 100vh;");
            builder.AddAttribute(18, CssScope);

            // Action buttons
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "container");
            builder.AddAttribute(21, CssScope);

            // The Authorized fragment renders only for a user who satisfies the Admin policy; the
            // lambda receives the authentication state and returns the fragment that writes the
            // button.
            builder.OpenComponent<AuthorizeView>(22);
            builder.AddAttribute(23, "Policy", "Admin");
            builder.AddAttribute(24, "Authorized", (RenderFragment<AuthenticationState>)(context => adminContent =>
                adminContent.AddMarkupContent(25, "<button class=\"container__normal-button\" b-atv7q5rk37>App Analytics</button>")));
            builder.CloseComponent();
            builder.AddMarkupContent(26, "\r\n        ");

            builder.OpenElement(27, "button");
            builder.AddAttribute(28, "class", NormalButtonClass);
            builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SuggestFeature));
            builder.AddAttribute(30, CssScope);
            builder.AddContent(31, "Feature Request");
            builder.CloseElement();
            builder.AddMarkupContent(32, "\r\n        ");

            builder.OpenElement(33, "button");
            builder.AddAttribute(34, "class", NormalButtonClass);
            builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReportBug));
            builder.AddAttribute(36, CssScope);
            builder.AddContent(37, "Report Issue");
            builder.CloseElement();
            builder.AddMarkupContent(38, "\r\n        ");

            builder.OpenElement(39, "button");
            builder.AddAttribute(40, "class", NormalButtonClass);
            builder.AddAttribute(41, "style", "margin-top: 20px; background-color: var(--error); color: var(--error-text)");
            builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Logout));
            builder.AddAttribute(43, CssScope);
            builder.AddContent(44, "Logout");
            builder.CloseElement();

            // Exactly one of the delete button and the advanced link is rendered; the flag swaps
            // them on the next render, which Blazor runs after the click handler returns.
            if (_advancedIsExpanded)
            {
                builder.OpenElement(45, "button");
                builder.AddAttribute(46, "class", "container__delete-button");
                builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { DeleteAccountConfirmation.Open(); }));
                builder.AddAttribute(48, CssScope);
                builder.AddContent(49, "Delete Account");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(50, "div");
                builder.AddAttribute(51, "class", "advanced-button");
                builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _advancedIsExpanded = !_advancedIsExpanded; }));
                builder.AddAttribute(53, CssScope);
                builder.AddMarkupContent(54, "Advanced <span class=\"fas fa-caret-down\" b-atv7q5rk37></span>");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(55, "\r\n    ");

            // Footer with version and contact
            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "style", "padding-bottom: 4rem;");
            builder.AddAttribute(58, CssScope);
            // This block is skipped until initialization has stored the version.
            if (_mauiVerisonNumber != null)
            {
                builder.OpenElement(59, "div");
                builder.AddAttribute(60, "class", "container__version");
                builder.AddAttribute(61, CssScope);
                builder.AddMarkupContent(62, "<div b-atv7q5rk37>Version:</div>\r\n                ");
                builder.OpenElement(63, "div");
                builder.AddAttribute(64, "style", "padding-left: 10px;");
                builder.AddAttribute(65, CssScope);
                builder.AddContent(66, _mauiVerisonNumber);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.AddMarkupContent(67, "<div class=\"container__contact\" b-atv7q5rk37><div b-atv7q5rk37>Contact:</div>\r\n            <div style=\"padding-left: 10px;\" b-atv7q5rk37>" + SupportEmail + "</div></div>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(68, "\r\n\r\n");

            // The modal is rendered on every pass so its reference can be captured; confirming
            // inside it calls DeleteAccount.
            builder.OpenComponent<DeleteAccountModal>(69);
            builder.AddAttribute(70, "OnClickDelete", EventCallback.Factory.Create(this, DeleteAccount));
            builder.AddComponentReferenceCapture(71, component => { DeleteAccountConfirmation = (DeleteAccountModal)component; });
            builder.CloseComponent();
        }

        /// <summary>
        /// Awaiting the cascaded authentication state can yield, so a first render may happen
        /// without the version; the version keeps only major and minor, so 2.5.1 becomes 2.5, and
        /// the page renders again once the method completes.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            WebLayout.ShowNav = true;
            var authState = await AuthenticationState;
            var claims = authState.User.Claims.ToArray();
            var version = _mauiMessenger.GetLocalMauiVersion();
            _mauiVerisonNumber = $"{version.Major}.{version.Minor}";
        }

        #region Click Methods
        private void NavigateBackwards()
        {
            _pageStackService.PopPage();
        }

        /// <summary>
        /// The account is deleted through the service before signing out; if the deletion throws,
        /// the logout step is not reached.
        /// </summary>
        private async Task DeleteAccount()
        {
            await _userManagementService.DeleteUserAsync();
            Logout();
        }

        private void Logout()
        {
            _authService.SignOut();
            _stateProvider.Logout();
        }

        private Task SuggestFeature()
        {
            return CreateEmailDraft("Feature Request");
        }

        private Task ReportBug()
        {
            return CreateEmailDraft("Report Bug");
        }
        #endregion

        /// <summary>
        /// Builds a mailto URI with the subject and body percent-encoded, so Feature Request
        /// becomes subject=Feature%20Request; the empty body leaves a trailing body= with nothing
        /// after it, and the host app is asked to open the draft.
        /// </summary>
        private async Task CreateEmailDraft(string subject)
        {
            string recipient = SupportEmail;
            string body = string.Empty;
            string mailtoLink = $"mailto:{recipient}?subject={Uri.EscapeDataString(subject)}&body={Uri.EscapeDataString(body)}";
            await _mauiMessenger.OpenInEmailAsync(mailtoLink);
        }
    }
}
