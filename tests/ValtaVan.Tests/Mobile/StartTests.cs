/*
 * Builds the app through TestPhone on fresh app data and checks what start-up wires. The resolved
 * IApplication must be App, and its main page's web view must hold exactly one root component:
 * RouterMobile on the "#app" selector. The MauiMessenger service must have its timestamp task and
 * each of its ten callbacks assigned.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using ValtaVan.Mobile;
using ValtaVan.UILibrary.Adapters;
using Xunit;

namespace ValtaVan.Tests.Mobile;

public class StartTests
{
    [Fact]
    public void The_app_starts_with_its_web_view_rooted_at_the_router_and_the_messenger_wired()
    {
        var mauiApp = TestPhone.CreateMauiApp();

        var app = Assert.IsType<App>(mauiApp.Services.GetRequiredService<IApplication>());
#pragma warning disable CS0618
        // The warning is muted only around this read of app.MainPage, which MAUI marks obsolete.
        var page = Assert.IsType<MainPage>(app.MainPage);
#pragma warning restore CS0618
        var root = Assert.Single(page.WebView.RootComponents);
        Assert.Equal(typeof(RouterMobile), root.ComponentType);
        Assert.Equal("#app", root.Selector);

        var messenger = mauiApp.Services.GetRequiredService<MauiMessenger>();
        Assert.NotNull(messenger.TimestampTask);
        Assert.All(new object[]
        {
            messenger.SetPaneColorAction, messenger.GetLocalVersionFunc, messenger.GetRemoteVersionAsyncFunc,
            messenger.OpenInEmailAsyncFunc, messenger.StartupBarcodeScanningAsyncFunc, messenger.ClickAction,
            messenger.SetBannerVisibilityAction, messenger.HideShieldAction, messenger.ShowShieldAction,
            messenger.ReloadWebViewAction
        }, Assert.NotNull);
        // The messenger must report a local MAUI version whose Major is 1.
        Assert.Equal(1, messenger.GetLocalMauiVersion().Major);
    }
}
