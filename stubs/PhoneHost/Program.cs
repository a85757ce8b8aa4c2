// Stand-in for the Android head of the app (MainApplication, MainActivity); not a device. It does what Android
// does and no more: installs the phone, builds the MAUI app, creates its window and raises the window's
// lifecycle events (Created and Activated at start; Deactivated and Stopped when the browser page is hidden,
// Resumed and Activated when it is visible again), and shows MainPage's BlazorWebView in a browser page at
// PhoneUrl (appsettings.json; override with the PhoneUrl environment variable or --PhoneUrl=...).
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Dispatching;
using PhoneEssentials;

var web = WebApplication.CreateBuilder(new WebApplicationOptions
{
    Args = args,
    ContentRootPath = AppContext.BaseDirectory
});
var address = web.Configuration["PhoneUrl"] ?? throw new InvalidOperationException("PhoneUrl is not set.");
var dataDirectory = web.Configuration["PhoneDataDirectory"] ?? Assembly.GetExecutingAssembly()
    .GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "PhoneDataDirectory").Value!;
web.WebHost.UseUrls(address);

var mainThread = Phone.Install(dataDirectory);
var window = await mainThread.DispatchAsync(() =>
{
    var mauiApp = ValtaVan.Mobile.MauiProgram.CreateMauiApp();
    var application = mauiApp.Services.GetRequiredService<IApplication>();
    IPlatformApplication.Current = new PhoneApplication(mauiApp.Services, application);
    var window = application.CreateWindow(new ActivationState(new MauiContext(mauiApp.Services)));
    window.Created();
    window.Activated();
    return window;
});

var stopped = false;
BrowserScreen.VisibilityChanged += visible => mainThread.Dispatch(() =>
{
    if (visible != stopped)
    {
        return;
    }

    stopped = !visible;
    Console.WriteLine($"[phone] app {(visible ? "back in the foreground" : "in the background")}");
    if (visible)
    {
        window.Resumed();
        window.Activated();
    }
    else
    {
        window.Deactivated();
        window.Stopped();
    }
});

var server = web.Build();
server.UseWebSockets();
server.Run(async context =>
{
    if (context.Request.Path == BrowserScreen.SocketPath && context.WebSockets.IsWebSocketRequest)
    {
        using var socket = await context.WebSockets.AcceptWebSocketAsync();
        await BrowserScreen.AttachAsync(socket, context.RequestAborted);
        return;
    }

    var isNavigation = context.Request.Headers["Sec-Fetch-Mode"] == "navigate"
        || context.Request.Headers.Accept.ToString().Contains("text/html");
    if (await BrowserScreen.GetAsync(new Uri(context.Request.GetEncodedUrl()), isNavigation) is not { } response)
    {
        context.Response.StatusCode = StatusCodes.Status404NotFound;
        return;
    }

    var (status, headers, content) = response;
    context.Response.StatusCode = status;
    foreach (var (name, value) in headers)
    {
        context.Response.Headers[name] = value;
    }

    await using (content)
    {
        await content.CopyToAsync(context.Response.Body);
    }
});

Console.WriteLine($"ValtaVan is on the phone's screen: open {address} in a browser.");
await server.RunAsync();

/// <summary>What Android's MauiApplication publishes: the app's services and its application.</summary>
internal sealed record PhoneApplication(IServiceProvider Services, IApplication Application) : IPlatformApplication;
