// Stand-in for the Microsoft.AspNetCore.Components.WebView.Maui package (BlazorWebView); not the real library.
namespace Microsoft.Extensions.DependencyInjection;

public static class BlazorWebViewServiceCollectionExtensions
{
    /// <summary>Adds the services Razor components get inside a web view (IJSRuntime, NavigationManager, …).</summary>
    public static IServiceCollection AddMauiBlazorWebView(this IServiceCollection services) =>
        services.AddBlazorWebView();
}
