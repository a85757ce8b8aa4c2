// Stand-in for the Microsoft.AspNetCore.Components.WebView.Maui package (BlazorWebView); not the real library.
using System.Net.WebSockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Channels;
using Microsoft.Maui.ApplicationModel;

namespace Microsoft.AspNetCore.Components.WebView.Maui;

/// <summary>
/// The phone's screen as one browser page, for the host program that serves it over loopback HTTP: it serves
/// the files of the BlazorWebView shown now (the host page gets a script that relays window.external over a
/// WebSocket at <see cref="SocketPath"/>) and attaches that page's socket to the view. A newer view placed in
/// a layout takes the page over: the page reloads and attaches to it.
/// </summary>
public static partial class BrowserScreen
{
    public const string SocketPath = "/_webview/socket";

    internal const string NavigateCommand = "__screen:navigate:";
    private const string ReloadCommand = "__screen:reload";
    private const string ScreenPrefix = "__screen:";

    private static readonly object Gate = new();
    private static BlazorWebView? _shown;
    private static Page? _page;

    /// <summary>Raised with true when the page becomes visible again, false when it is hidden
    /// (the phone's app coming back to or leaving the foreground).</summary>
    public static event Action<bool>? VisibilityChanged;

    /// <summary>The response to a GET of <paramref name="requestUri"/>, or null when no web view is shown.
    /// A navigation to an unknown path gets the host page, as client-side routes need.</summary>
    public static async Task<(int StatusCode, IDictionary<string, string> Headers, Stream Content)?> GetAsync(
        Uri requestUri, bool isNavigation)
    {
        BlazorWebView? view;
        lock (Gate)
        {
            view = _shown;
        }

        if (view == null)
        {
            return null;
        }

        var manager = await view.GetManagerAsync(new Uri(requestUri.GetLeftPart(UriPartial.Authority) + "/"));
        if (!manager.TryGetResponse(new Uri(manager.AppBaseUri, requestUri.PathAndQuery), isNavigation,
                out var status, out var content, out var headers))
        {
            return null;
        }

        if (headers.TryGetValue("Content-Type", out var type) && type.StartsWith("text/html"))
        {
            using var reader = new StreamReader(content);
            var page = await reader.ReadToEndAsync();
            var head = HeadTag().Match(page);
            page = head.Success ? page.Insert(head.Index + head.Length, ScreenScript()) : ScreenScript() + page;
            content = new MemoryStream(Encoding.UTF8.GetBytes(page));
            headers.Remove("Content-Length");
        }

        return (status, headers, content);
    }

    /// <summary>Attaches the browser page on <paramref name="socket"/> to the web view shown now, in place of
    /// any page attached before; completes when the socket closes.</summary>
    public static async Task AttachAsync(WebSocket socket, CancellationToken cancellationToken)
    {
        Page? previous;
        Page page;
        lock (Gate)
        {
            if (_shown == null)
            {
                return;
            }

            previous = _page;
            page = _page = new Page(socket, _shown);
        }

        previous?.Close();
        try
        {
            await page.RunAsync(message => Receive(page, message), cancellationToken);
        }
        finally
        {
            lock (Gate)
            {
                if (_page == page)
                {
                    _page = null;
                }
            }
        }
    }

    internal static void Show(BlazorWebView view)
    {
        Page? page;
        lock (Gate)
        {
            _shown = view;
            page = _page;
        }

        if (page != null && page.View != view)
        {
            page.Send(ReloadCommand);
        }
    }

    internal static void Hide(BlazorWebView view)
    {
        lock (Gate)
        {
            if (_shown == view)
            {
                _shown = null;
            }
        }
    }

    internal static bool IsAttached(BlazorWebView view) => _page?.View == view;

    internal static void Send(BlazorWebView view, string message)
    {
        var page = _page;
        if (page?.View == view)
        {
            page.Send(message);
        }
    }

    private static void Receive(Page page, string message)
    {
        if (!message.StartsWith(ScreenPrefix))
        {
            page.View.Receive(message);
            return;
        }

        var what = message[ScreenPrefix.Length..];
        if (what is "visible" or "hidden")
        {
            VisibilityChanged?.Invoke(what == "visible");
        }
        else if (what.StartsWith("open:") && Uri.TryCreate(what["open:".Length..], UriKind.Absolute, out var uri))
        {
            _ = Launcher.Default.OpenAsync(uri);
        }
    }

    private static string ScreenScript()
    {
        using var stream = typeof(BrowserScreen).Assembly.GetManifestResourceStream("screen.js")!;
        using var reader = new StreamReader(stream);
        return $"<script>{reader.ReadToEnd().Replace("__SOCKET_PATH__", SocketPath)}</script>";
    }

    [GeneratedRegex("<head[^>]*>", RegexOptions.IgnoreCase)]
    private static partial Regex HeadTag();

    /// <summary>One browser page's socket: messages out go through a queue, one send at a time.</summary>
    private sealed class Page
    {
        private readonly WebSocket _socket;
        private readonly Channel<string> _outgoing = Channel.CreateUnbounded<string>();

        public Page(WebSocket socket, BlazorWebView view)
        {
            _socket = socket;
            View = view;
        }

        public BlazorWebView View { get; }

        public void Send(string message) => _outgoing.Writer.TryWrite(message);

        public void Close() => _outgoing.Writer.TryComplete();

        public async Task RunAsync(Action<string> receive, CancellationToken cancellationToken)
        {
            var sending = SendAllAsync(cancellationToken);
            var buffer = new byte[64 * 1024];
            var message = new MemoryStream();
            try
            {
                while (_socket.State == WebSocketState.Open && !sending.IsCompleted)
                {
                    var result = await _socket.ReceiveAsync(buffer, cancellationToken);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        break;
                    }

                    message.Write(buffer, 0, result.Count);
                    if (result.EndOfMessage)
                    {
                        receive(Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length));
                        message.SetLength(0);
                    }
                }
            }
            catch (Exception ex) when (ex is WebSocketException or OperationCanceledException)
            {
            }
            finally
            {
                Close();
                await sending;
            }
        }

        private async Task SendAllAsync(CancellationToken cancellationToken)
        {
            try
            {
                await foreach (var message in _outgoing.Reader.ReadAllAsync(cancellationToken))
                {
                    await _socket.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true,
                        cancellationToken);
                }

                if (_socket.State == WebSocketState.Open)
                {
                    await _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "replaced", cancellationToken);
                }
            }
            catch (Exception ex) when (ex is WebSocketException or OperationCanceledException)
            {
            }
        }
    }
}
