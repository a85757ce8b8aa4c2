/*
 * Runs the sign-in screen: it collects email and password, calls the auth service, and on success
 * marks the user logged in, refreshes the user record, starts the data sync and navigates to the
 * root route. Opening the screen wipes the cached items, state caches, day-selection cache and
 * page stacks, so each sign-in starts from empty state. Reset-password and sign-up steps are
 * pushed onto the sign-in stack. An unverified account is offered a resend of the verification
 * email through a confirmation modal, whose reference is captured during rendering.
 */
using ValtaVan.Models.Authentication;
using ValtaVan.UILibrary.Adapters;
using ValtaVan.UILibrary.Authentication;
using ValtaVan.UILibrary.Components.UI;
using ValtaVan.UILibrary.Extensions;
using ValtaVan.UILibrary.Services;
using ValtaVan.UILibrary.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ValtaVan.UILibrary.Components.Landing
{
    public class SignInPage : ComponentBase
    {
        [Inject] private CustomStateProvider StateProvider { get; set; }
        [Inject] private IUserManagementService UserManagementService { get;set; }
        [Inject] private IAuthService _authService { get; set; }
        [Inject] private IDataSyncService _dataSyncService { get; set; }
        [Inject] private IStateService _stateService { get; set; }
        [Inject] private MauiMessenger _mauiMessenger { get; set; }
        [Inject] private ISignInStackService _signInStackService { get; set; }
        [Inject] private NavigationManager _navManager { get; set; }
        [Inject] private ICacheItemDatabase _cacheItemDatabase { get; set; }
        [Inject] private IDaySelectionService _daySelectionService { get; set; }
        [Inject] private IPageStackService _pageStackService { get; set; }
        [CascadingParameter]
        public MainLayout.MainLayoutWeb WebLayout { get; set; }

        /// <summary>
        /// Set by the reference capture in BuildRenderTree, so it is null until the first render;
        /// BeginLogin runs only from the Login button click, which comes after that render.
        /// </summary>
        private ConfirmationModal _confirmationModal { get; set; }
        private bool _loading = false;
        /// <summary>
        /// While true, the Login button is replaced by a spinner, so the button cannot be clicked
        /// again while SignInAsync is pending.
        /// </summary>
        private bool _loadingLogin = false;
        private string _email = string.Empty;
        private string _password = string.Empty;
        /// <summary>
        /// Null means no error row is rendered; any non-null text returned by SignInAsync is shown
        /// under the password field until a later attempt replaces it.
        /// </summary>
        private string _errorMessage = null;

        /// <summary>
        /// Sequence numbers are fixed per position so the renderer can match elements across
        /// renders; new markup needs its own unique, stable numbers.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "landing-page");
            builder.AddAttribute(2, "b-aa5n79ex3j");
            builder.AddMarkupContent(3, "<img src=\"_content/ValtaVan.UILibrary/images/valtavansplash.svg\" alt=\"Logo\" b-aa5n79ex3j>\r\n\r\n    ");

            builder.OpenComponent<LoginInput>(4);
            builder.AddAttribute(5, "Placeholder", "Email");
            builder.AddAttribute(6, "IsEmail", true);
            builder.AddAttribute(7, "Id", "emailInput");
            builder.AddAttribute(8, "InputValue", _email);
            // Each change flows back through InputValueChanged into _email, and the next render
            // passes it back as InputValue, giving a two-way binding.
            builder.AddAttribute(9, "InputValueChanged", EventCallback.Factory.Create<string>(this, value => _email = value));
            builder.CloseComponent();
            builder.AddMarkupContent(10, "\r\n    ");

            builder.OpenComponent<LoginInput>(11);
            builder.AddAttribute(12, "Placeholder", "Password");
            builder.AddAttribute(13, "IsPassword", true);
            builder.AddAttribute(14, "Id", "passwordInput");
            builder.AddAttribute(15, "InputValue", _password);
            builder.AddAttribute(16, "InputValueChanged", EventCallback.Factory.Create<string>(this, value => _password = value));
            builder.CloseComponent();

            if (_errorMessage != null)
            {
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "error-message");
                builder.AddAttribute(19, "b-aa5n79ex3j");
                builder.AddContent(20, _errorMessage);
                builder.CloseElement();
            }

            // Only one of the spinner and the Login button exists at a time, both driven by
            // _loadingLogin.
            if (_loadingLogin)
            {
                builder.AddMarkupContent(21, "<div class=\"spinner-button\" b-aa5n79ex3j><div class=\"spinner-border\" style=\"height: 22px; width: 22px; border-width: 2px;\" role=\"status\" b-aa5n79ex3j></div></div>");
            }
            else
            {
                builder.OpenElement(22, "button");
                builder.AddAttribute(23, "class", "sign-in");
                builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BeginLogin));
                builder.AddAttribute(25, "b-aa5n79ex3j");
                builder.AddContent(26, "Login");
                builder.CloseElement();
            }

            builder.OpenElement(27, "button");
            builder.AddAttribute(28, "class", "forgot-password");
            builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenResetPassword));
            builder.AddAttribute(30, "b-aa5n79ex3j");
            builder.AddContent(31, "Forgot Password?");
            builder.CloseElement();
            builder.AddMarkupContent(32, "\r\n    ");

            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "signup-container");
            builder.AddAttribute(35, "b-aa5n79ex3j");
            builder.AddMarkupContent(36, "<span b-aa5n79ex3j>Don't have an account?</span>\r\n        ");
            builder.OpenElement(37, "button");
            builder.AddAttribute(38, "class", "sign-up");
            builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SignUp));
            builder.AddAttribute(40, "b-aa5n79ex3j");
            builder.AddContent(41, "Sign up");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.AddMarkupContent(42, "\r\n\r\n");

            builder.OpenComponent<ConfirmationModal>(43);
            builder.AddAttribute(44, "ApplyButtonName", "Resend");
            builder.AddAttribute(45, "DenyButtonName", "Cancel");
            builder.AddAttribute(46, "OnApply", EventCallback.Factory.Create(this, ResendVerificationLink));
            // Stores the rendered modal instance so BeginLogin can open it with the
            // unverified-account prompt.
            builder.AddComponentReferenceCapture(47, modal => _confirmationModal = (ConfirmationModal)modal);
            builder.CloseComponent();
        }

        protected override void OnAfterRender(bool firstRender)
        {
            // Hides the messenger's shield once, after the first render, rather than on every
            // re-render.
            if (firstRender)
            {
                _mauiMessenger.HideShield();
            }
        }

        /// <summary>
        /// The layout's nav is hidden, then the cache database delete is awaited before the
        /// in-memory caches and page stacks are cleared.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            WebLayout.ShowNav = false;
            await _cacheItemDatabase.DeleteAllAsync();
            _stateService.ClearCaches();
            _daySelectionService.DeleteAllCache();
            _pageStackService.ResetStacks();
        }

        void OpenResetPassword()
        {
            _signInStackService.PushPage<SignInResetPassword1>();
        }

        async Task ResendVerificationLink()
        {
            // Uses whatever _email holds when Resend is pressed, which is the address from the
            // failed attempt unless the field was edited since.
            VerificationRequest request = new()
            {
                Email = _email
            };
            await UserManagementService.ResendVerificationLink(request);
        }

        /// <summary>
        /// The three results from SignInAsync are checked in order: an error message wins, then a
        /// false success with no message is treated as an unverified account, and only a true
        /// success goes on.
        /// </summary>
        async Task BeginLogin(MouseEventArgs args)
        {
            // Because this runs as an event callback, the component re-renders at the first await,
            // so the spinner shows while SignInAsync is pending.
            _loadingLogin = true;
            var (isSuccess, user, errorMessage) = await _authService.SignInAsync(_email, _password);

            if (errorMessage != null)
            {
                _errorMessage = errorMessage;
                _loadingLogin = false;
                return;
            }

            // Reached only when errorMessage is null, so a false isSuccess here means the
            // unverified case rather than a reported error.
            if (!isSuccess)
            {
                _errorMessage = null;
                await _confirmationModal.OpenAsync("Looks like your account has not been verified yet. Would you like to resend the verification email?");
                _loadingLogin = false;
                return;
            }

            // The state provider is marked logged in and the user record updated before navigating
            // to the authorized root route.
            StateProvider.Login();
            await UserManagementService.UpdateUserAsync();
            // The sync task is stored on the shared messenger without being awaited; HomeStack
            // awaits it after its first render to read the timestamp and version data.
            _mauiMessenger.TimestampTask = _dataSyncService.Initialize();
            _signInStackService.ClearStackCache();
            // The root route is where HomeStack is mounted.
            _navManager.NavigateTo("", false, false);

            _loadingLogin = false;
        }


        void SignUp()
        {
            // Sign-up steps, like the reset-password step, go onto the sign-in stack instead of
            // through the navigation manager.
            _signInStackService.PushPage<SignUpFullName>();
        }
    }
}
