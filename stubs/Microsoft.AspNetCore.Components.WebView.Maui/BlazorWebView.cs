// Stand-in for the Microsoft.AspNetCore.Components.WebView.Maui package (BlazorWebView); not the real library.
using System.Collections.Specialized;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.FileProviders;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;

namespace Microsoft.AspNetCore.Components.WebView.Maui;

/// <summary>
/// A view that hosts Razor components with the real Blazor webview runtime. Instead of a phone's web view it
/// is shown in the browser page attached to <see cref="BrowserScreen"/>; the view last placed in a layout is
/// the one shown. Services come from the MAUI app (its handler's context, else IPlatformApplication.Current),
/// one scope per loaded page, as on a phone.
/// </summary>
public class BlazorWebView : View
{
    private BrowserWebViewManager? _manager;

    public BlazorWebView()
    {
        RootComponents.CollectionChanged += OnRootComponentsChanged;
    }

    /// <summary>The host page, relative to the app's content: its folder is the web root (e.g. wwwroot/index.html).</summary>
    public string? HostPage { get; set; }

    public RootComponentsCollection RootComponents { get; } = [];

    /// <summary>Runs <paramref name="workItem"/> with the page's scoped services on the web view's dispatcher;
    /// false when no browser page is attached.</summary>
    public Task<bool> TryDispatchAsync(Action<IServiceProvider> workItem) =>
        _manager != null && BrowserScreen.IsAttached(this) ? _manager.TryDispatchAsync(workItem) : Task.FromResult(false);

    protected override void OnParentSet()
    {
        base.OnParentSet();
        if (Parent != null)
        {
            BrowserScreen.Show(this);
        }
        else
        {
            BrowserScreen.Hide(this);
            var manager = _manager;
            _manager = null;
            _ = manager?.DisposeAsync().AsTask();
        }
    }

    internal Task<BrowserWebViewManager> GetManagerAsync(Uri appBaseUri) =>
        Dispatcher is { IsDispatchRequired: true } dispatcher
            ? dispatcher.DispatchAsync(() => GetManager(appBaseUri))
            : Task.FromResult(GetManager(appBaseUri));

    internal void Receive(string message)
    {
        if (_manager is { } manager)
        {
            RunOnMainThread(() => manager.Receive(message));
        }
    }

    private BrowserWebViewManager GetManager(Uri appBaseUri)
    {
        if (_manager != null)
        {
            return _manager;
        }

        var services = Handler?.MauiContext?.Services ?? IPlatformApplication.Current?.Services
            ?? throw new InvalidOperationException("BlazorWebView found no MAUI app services: no handler and no IPlatformApplication.Current.");
        var hostPage = HostPage ?? throw new InvalidOperationException("BlazorWebView.HostPage is not set.");
        var appAssembly = Application.Current?.GetType().Assembly ?? RootComponents.First().ComponentType!.Assembly;

        _manager = new BrowserWebViewManager(
            this,
            services,
            Dispatcher is { } dispatcher ? new MauiComponentsDispatcher(dispatcher) : Components.Dispatcher.CreateDefault(),
            appBaseUri,
            WebRoot(appAssembly, Path.GetDirectoryName(hostPage) ?? ""),
            Path.GetFileName(hostPage));
        foreach (var component in RootComponents)
        {
            _ = _manager.AddRootComponentAsync(component.ComponentType!, component.Selector!, ParameterView.Empty);
        }

        return _manager;
    }

    /// <summary>The web root the app was built with: its static web assets manifest when built for development,
    /// else the published folder beside the app.</summary>
    private static IFileProvider WebRoot(System.Reflection.Assembly appAssembly, string contentRoot)
    {
        var folder = Path.GetDirectoryName(appAssembly.Location) ?? AppContext.BaseDirectory;
        var manifest = Path.Combine(folder, $"{appAssembly.GetName().Name}.staticwebassets.runtime.json");
        return File.Exists(manifest)
            ? new StaticWebAssetsFileProvider(manifest)
            : new PhysicalFileProvider(Path.GetFullPath(Path.Combine(folder, contentRoot)));
    }

    private void OnRootComponentsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (_manager is not { } manager)
        {
            return;
        }

        foreach (var component in e.OldItems?.Cast<RootComponent>() ?? [])
        {
            _ = manager.RemoveRootComponentAsync(component.Selector!);
        }

        foreach (var component in e.NewItems?.Cast<RootComponent>() ?? [])
        {
            _ = manager.AddRootComponentAsync(component.ComponentType!, component.Selector!, ParameterView.Empty);
        }
    }

    private void RunOnMainThread(Action action)
    {
        if (Dispatcher is { IsDispatchRequired: true } dispatcher)
        {
            dispatcher.Dispatch(action);
        }
        else
        {
            action();
        }
    }
}
