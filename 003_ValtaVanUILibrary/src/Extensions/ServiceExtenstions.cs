/*
 * Registers the UI library's services in one call: a messenger, local storage, an admin
 * authorization policy, a named API HTTP client with a token-refresh handler, and the library
 * services. Some services get a new instance per resolution. Singletons share one instance and its
 * state with every consumer for the container's lifetime.
 */
using Microsoft.Extensions.DependencyInjection;
using ValtaVan.UILibrary.Services;
using ValtaVan.UILibrary.Services.Interfaces;
using System;
using System.Net.Http;
using Microsoft.AspNetCore.Authorization;
using ValtaVan.UILibrary.Adapters;
using Blazored.LocalStorage;
using ValtaVan.UILibrary.Components.Groceries;

namespace ValtaVan.UILibrary.Extensions
{
    public static class ServiceExtenstions
    {
        public static void AddUILibrary(this IServiceCollection services, string apiUrl)
        {
            //own services
            services.AddSingleton<MauiMessenger>();

            // blazor localstorage
            services.AddBlazoredLocalStorage();

            //http helpers
            services.AddOptions();

            //Authorization
            services.AddAuthorizationCore(options =>
            {
                // The policy passes only when the user has an email claim equal to one of the two
                // listed values.
                options.AddPolicy("Admin", policy =>
                    policy.RequireClaim("email", "owner@mail.example", "owner.alt@mail.example"));
            });

            //http clients
            services.AddTransient<TokenRefreshHandler>();
            // The base-address lambda runs when a client is created, so a malformed apiUrl throws
            // on first use rather than here.
            services.AddHttpClient("ValtaVan.Api", client =>
               client.BaseAddress = new Uri(apiUrl)
            ).AddHttpMessageHandler<TokenRefreshHandler>();

            // Injecting HttpClient directly gives a new instance of the named client, so it
            // carries the base address and the token-refresh handler.
            services.AddTransient(sp => sp.GetRequiredService<IHttpClientFactory>().CreateClient("ValtaVan.Api"));

            //transients
            services.AddTransient<IHttpClientHelper, HttpClientHelper>();
            services.AddTransient<IGroceryListPresenter, GroceryListPresenter>();
            services.AddTransient<IUserManagementService, UserManagementService>();
            services.AddTransient<INutritionixService, NutritionixService>();
            services.AddTransient<IGetStreamService, GetStreamService>();

            //singletons
            services.AddSingleton<IProfileService, ProfileService>();
            services.AddSingleton<IDaySelectionService, DaySelectionService>();
            services.AddSingleton<IStateService, StateService>();
            services.AddSingleton<ILogGoalService, LogGoalService>();
            services.AddSingleton<IPageStackService, PageStackService>();
            services.AddSingleton<ISignInStackService, SignInStackService>();
        }
    }
}
