using Bunit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;
using ValtaVan.Mobile;
using Xunit;

namespace ValtaVan.Tests;

// The app's screen as the phone shows it: RouterMobile rendered over the services that MauiProgram
// joins, with the API stand-in behind them. The browser's JS functions answer as set up here.
public sealed class AppScreen : IDisposable
{
    public MauiApp MauiApp { get; }
    public App App { get; }
    public IServiceProvider Services => _scope.ServiceProvider;
    private readonly IServiceScope _scope;
    public BunitContext Context { get; } = new BunitContext();
    public IRenderedComponent<RouterMobile> Router { get; private set; }
    public NavigationManager Navigation => Context.Services.GetRequiredService<NavigationManager>();

    public AppScreen(string appDataDirectory = null)
    {
        TestApi.EnsureStarted();
        // Screens wait on the API stand-in; a loaded machine is slower than the default second.
        BunitContext.DefaultWaitTimeout = TimeSpan.FromSeconds(30);
        MauiApp = TestPhone.CreateMauiApp(appDataDirectory);
        _scope = MauiApp.Services.CreateScope();
        App = (App)MauiApp.Services.GetRequiredService<Microsoft.Maui.IApplication>();
        Context.JSInterop.Mode = JSRuntimeMode.Loose;
        Context.JSInterop.Setup<string>(i => i.Identifier.StartsWith("getActivitiesFrom")).SetResult("[]");
        Context.Services.AddTransient(_ => Get<HttpClient>());
        Context.Services.AddSingleton(_ => Get<AuthenticationStateProvider>());
        Context.Services.AddSingleton(_ => Get<IAuthorizationService>());
        Context.Services.AddSingleton(_ => Get<IAuthorizationPolicyProvider>());
        Context.Services.AddFallbackServiceProvider(Services);
    }

    public T Get<T>() => Services.GetRequiredService<T>();

    public IRenderedComponent<RouterMobile> Start()
    {
        Router = Context.Render<RouterMobile>();
        return Router;
    }

    // Signs in on the sign-in page as a person would and waits for the Home tab.
    public async Task<IRenderedComponent<RouterMobile>> StartSignedInAsync((string Username, string Email, string Password) user)
    {
        Start();
        Router.WaitForAssertion(() => Router.Find("#emailInput"));
        await Router.Find("#emailInput").InputAsync(new ChangeEventArgs { Value = user.Email });
        await Router.Find("#passwordInput").InputAsync(new ChangeEventArgs { Value = user.Password });
        await Router.Find("button.sign-in").ClickAsync(new());
        Router.WaitForAssertion(() => Assert.NotEmpty(Router.FindAll(".nav-footer")), TimeSpan.FromSeconds(30));
        return Router;
    }

    public void Dispose()
    {
        Context.Dispose();
        _scope.Dispose();
        MauiApp.Dispose();
    }
}
