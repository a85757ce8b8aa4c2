/*
 * Builds the MAUI app: registers the Blazor WebView, ads, fonts and barcode reader, then reads
 * appsettings.json from an embedded resource into configuration. Configuration values feed the
 * Firebase auth setup, the UI library's API base URL and the image store URL. The method then
 * registers local SQLite-style databases and sync services, and sets global Newtonsoft.Json
 * defaults before building the app.
 */
using Firebase.Auth;
using Firebase.Auth.Providers;
using ValtaVan.Mobile.Authentication;
using ValtaVan.Mobile.LocalDatabase;
using ValtaVan.Mobile.LocalDatabase.FoodLogs;
using ValtaVan.Mobile.LocalDatabase.PendingSync;
using ValtaVan.Mobile.LocalDatabase.Syncing;
using ValtaVan.Mobile.LocalDatabase.Users;
using ValtaVan.Mobile.Services;
using ValtaVan.Mobile.Services.Interfaces;
using ValtaVan.UILibrary.Authentication;
using ValtaVan.UILibrary.Extensions;
using ValtaVan.UILibrary.Services;
using ValtaVan.UILibrary.Services.Interfaces;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.Json;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Hosting;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.LifecycleEvents;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Plugin.MauiMTAdmob;
using System.Reflection;
using ZXing.Net.Maui.Controls;
namespace ValtaVan.Mobile;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseMauiMTAdmob() //Use MT.AdMob
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
            })
            .UseBarcodeReader();
               builder.Services.AddMauiBlazorWebView();

        // The resource name must match the assembly's default namespace plus the folder path, or
        // the stream is null despite the null-forgiving operator. The using declaration keeps the
        // stream open until the method returns, after the configuration has read it.
        using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ValtaVan.Mobile.wwwroot.appsettings.json")!;

        var config = new ConfigurationBuilder()
            .AddJsonStream(stream)
            .Build();

        builder.Services.AddTransient<MainPage>();
        // CacheItemDatabase is also registered below under ICacheItemDatabase; as two separate
        // singleton registrations, the concrete type and the interface resolve to different
        // instances.
        builder.Services.AddSingleton<CacheItemDatabase>();
        builder.Services.AddSingleton<LogsDatabase>();
        builder.Services.AddSingleton<SyncDatabase>();
        builder.Services.AddSingleton<PendingSyncDatabase>();
        builder.Services.AddSingleton<UsersDatabase>();
        builder.Services.AddSingleton<PendingGrocerySyncDatabase>();




// Missing keys in appsettings.json give null ApiKey or AuthDomain here; only email/password
// sign-in is configured.
FirebaseAuthConfig firebaseAuthConfig = new FirebaseAuthConfig
        {
            ApiKey = config["FirebaseApiKey"],
            AuthDomain = config["FirebaseAuthDomain"],
            Providers = new FirebaseAuthProvider[]{
            new EmailProvider()
            }
        };
        builder.Services.AddSingleton<FirebaseAuthConfig>(firebaseAuthConfig);
        builder.Services.AddSingleton<IAuthService, AuthService>();
        builder.Services.AddScoped<CustomStateProvider>();
        // Forwarding to CustomStateProvider makes both service types resolve to the same instance
        // within a scope, so state changes raised by one are seen through the other.
        builder.Services.AddScoped<AuthenticationStateProvider>(s => s.GetRequiredService<CustomStateProvider>());
        builder.Services.AddUILibrary(config["ApiUrl"]);
        // Overrides the static URL only when the key exists; otherwise the existing default is
        // kept.
        ValtaVan.Models.Extensions.StringExtensions.ImageStoreUrl = config["ImageStoreUrl"] ?? ValtaVan.Models.Extensions.StringExtensions.ImageStoreUrl;
        builder.Services.AddTransient<IValtaVanService, MobileValtaVanService>();

        builder.Services.AddSingleton<ILocalTimestampService, LocalTimestampService>();
        builder.Services.AddTransient<IFoodLoggerService, MobileFoodLoggerService>();
        builder.Services.AddTransient<IDataSyncService, DataSyncService>();
        builder.Services.AddTransient<IGlobalUsersService, GlobalUsersService>();
        builder.Services.AddTransient<IRecentFoodsService, RecentFoodsService>();
        builder.Services.AddSingleton<ICacheItemDatabase, CacheItemDatabase>();
        builder.Services.AddSingleton<IEventAggregator, EventAggregator>();
        builder.Services.AddTransient<IGrocerySyncService, GrocerySyncService>();
        // Applies to every JsonConvert call that passes no explicit settings, including the cache
        // and request serialization in DataSyncService, so property names are camelCased on both
        // write and read.
        JsonConvert.DefaultSettings = () => new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };




        return builder.Build();
    }

}
