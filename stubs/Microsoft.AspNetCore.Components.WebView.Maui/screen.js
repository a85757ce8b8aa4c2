// Stand-in for the Microsoft.AspNetCore.Components.WebView.Maui package (BlazorWebView); not the real library.
// Injected at the top of the host page: gives blazor.webview.js the window.external a phone's web view has,
// relayed over a WebSocket to the app, and reports what a phone's screen would (shown/hidden, links to other apps).
(() => {
    const socket = new WebSocket(location.origin.replace(/^http/, 'ws') + '__SOCKET_PATH__');
    const waiting = [];
    let receive = () => { };
    let unloading = false;
    const send = message => socket.readyState === WebSocket.OPEN ? socket.send(message) : waiting.push(message);
    const tell = what => send('__screen:' + what);

    socket.onopen = () => {
        waiting.splice(0).forEach(message => socket.send(message));
        tell(document.visibilityState);
    };
    socket.onmessage = event => {
        if (event.data === '__screen:reload') {
            location.reload();
        } else if (event.data.startsWith('__screen:navigate:')) {
            location.href = event.data.substring('__screen:navigate:'.length);
        } else {
            receive(event.data);
        }
    };
    window.external = { sendMessage: send, receiveMessage: callback => receive = callback };

    addEventListener('pagehide', () => unloading = true);
    document.addEventListener('visibilitychange', () => unloading || tell(document.visibilityState));

    // A phone's web view hands pages of other sites (and mailto: links) to other apps.
    window.navigation?.addEventListener('navigate', event => {
        const url = new URL(event.destination.url);
        if (url.origin !== location.origin && event.cancelable) {
            event.preventDefault();
            tell('open:' + url.href);
        }
    });
})();
