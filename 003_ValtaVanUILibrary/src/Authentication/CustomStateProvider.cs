/*
 * Supplies Blazor's authentication state by asking IAuthService for the current user and turning
 * that user into a ClaimsPrincipal. Every state query also drives the native UI through
 * MauiMessenger: it sets a pane color and shows the banner only when a user was found. Login and
 * Logout both just re-query the state and broadcast it. What the app sees therefore depends only
 * on what IAuthService returns at that moment.
 */
using ValtaVan.UILibrary.Adapters;
using Microsoft.AspNetCore.Components.Authorization;
using System.Security.Claims;

namespace ValtaVan.UILibrary.Authentication
{
    public class CustomStateProvider : AuthenticationStateProvider
    {
        private readonly IAuthService _authService;
        private readonly MauiMessenger _mauiMessenger;

        public CustomStateProvider(IAuthService authService, MauiMessenger mauiMessenger)
        {
            _authService = authService;
            _mauiMessenger = mauiMessenger;
        }

        public override async Task<AuthenticationState> GetAuthenticationStateAsync()
        {
            // An identity with no authentication type counts as unauthenticated. A null user
            // leaves this in place.
            var identity = new ClaimsIdentity();

            var user = await GetCurrentUserAsync();


            if (user is not null)
            {
                var claims = new[]
                {
                    new Claim("username", user.Username),
                    new Claim("name", user.FullName),
                    new Claim("email", user.Email),
                    new Claim("isPremium", user.IsPremium.ToString()),
                    new Claim("streamToken",user.StreamToken)
                };

                // Passing an authentication type string is what makes IsAuthenticated true for
                // this identity.
                identity = new ClaimsIdentity(claims, "Server authentication");
            }

            return new AuthenticationState(new ClaimsPrincipal(identity));
        }

        public void Login()
        {
            // Re-reads the user rather than setting one, so the caller must already have stored
            // the user where IAuthService will return it.
            NotifyAuthenticationStateChanged(GetAuthenticationStateAsync());
        }

        public void Logout()
        {
            // Same re-query as Login. The logged-out state only appears if IAuthService now
            // returns null.
            NotifyAuthenticationStateChanged(GetAuthenticationStateAsync());
        }

        public async Task<ValtaVanUser> GetCurrentUserAsync()
        {
            return await GetMobileUserAsync();
        }

        private async Task<ValtaVanUser> GetMobileUserAsync()
        {
            var user = await _authService.GetUserAsync();
            var isAuthenticated = user != null;
            // Runs as a side effect on every state query, including each Login and Logout
            // notification.
            _mauiMessenger.SetPaneColor("#161b1d");
            _mauiMessenger.SetBannerVisability(isAuthenticated);
            return user;
        }
    }
}
