// Stand-in for the Microsoft.AspNetCore.Components.WebView.Maui package (BlazorWebView); not the real library.
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.FileProviders;

namespace Microsoft.AspNetCore.Components.WebView.Maui;

/// <summary>The Blazor webview runtime of one BlazorWebView, talking to the browser page that shows it.</summary>
internal sealed class BrowserWebViewManager : WebViewManager
{
    private readonly BlazorWebView _view;

    public BrowserWebViewManager(BlazorWebView view, IServiceProvider services, Dispatcher dispatcher, Uri appBaseUri,
        IFileProvider webRoot, string hostPage)
        : base(services, dispatcher, appBaseUri, webRoot, new JSComponentConfigurationStore(), hostPage)
    {
        _view = view;
        AppBaseUri = appBaseUri;
    }

    public Uri AppBaseUri { get; }

    public void Receive(string message) => MessageReceived(AppBaseUri, message);

    public bool TryGetResponse(Uri uri, bool isNavigation, out int statusCode, out Stream content,
        out IDictionary<string, string> headers) =>
        TryGetResponseContent(uri.AbsoluteUri, isNavigation, out statusCode, out _, out content, out headers);

    /// <summary>
    /// The message goes to the attached browser page's socket, not to a native web view, and is
    /// dropped when no page is attached to this view.
    /// </summary>
    protected override void SendMessage(string message) => BrowserScreen.Send(_view, message);

    /// <summary>
    /// Navigation is a command sent the same way and dropped likewise, not a load of the URL in a
    /// native web view.
    /// </summary>
    protected override void NavigateCore(Uri absoluteUri) => BrowserScreen.Send(_view, BrowserScreen.NavigateCommand + absoluteUri);
}

/// <summary>Runs Blazor's work on the MAUI dispatcher of the view, the phone's main thread.</summary>
internal sealed class MauiComponentsDispatcher : Dispatcher
{
    private readonly Microsoft.Maui.Dispatching.IDispatcher _dispatcher;

    public MauiComponentsDispatcher(Microsoft.Maui.Dispatching.IDispatcher dispatcher)
    {
        _dispatcher = dispatcher;
    }

    public override bool CheckAccess() => !_dispatcher.IsDispatchRequired;

    public override Task InvokeAsync(Action workItem) => InvokeAsync(() =>
    {
        workItem();
        return true;
    });

    public override Task InvokeAsync(Func<Task> workItem) => InvokeAsync(async () =>
    {
        await workItem();
        return true;
    });

    public override Task<TResult> InvokeAsync<TResult>(Func<TResult> workItem) => InvokeAsync(() => Task.FromResult(workItem()));

    public override Task<TResult> InvokeAsync<TResult>(Func<Task<TResult>> workItem)
    {
        if (CheckAccess())
        {
            try
            {
                return workItem();
            }
            catch (Exception ex)
            {
                return Task.FromException<TResult>(ex);
            }
        }

        var done = new TaskCompletionSource<TResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        _dispatcher.Dispatch(async () =>
        {
            try
            {
                done.SetResult(await workItem());
            }
            catch (Exception ex)
            {
                done.SetException(ex);
            }
        });
        return done.Task;
    }
}
