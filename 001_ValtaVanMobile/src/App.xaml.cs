/*
 * Connects the MAUI application shell to the Blazor UI and tracks app-lifecycle state. The
 * constructor starts the first data sync and hands the shared MauiMessenger delegates for native
 * features: haptics, background colour, e-mail launch, barcode scanning and version lookup. It
 * then builds MainPage around that messenger. Window activation refreshes user data, and window
 * resumption re-runs the sync, checks notifications, compares versions and broadcasts the new
 * timestamp. A local CacheItemDatabase holds keyed flags and counters that persist across
 * sessions. Most native calls log failures through IValtaVanService with the error trace and then
 * rethrow.
 */
using ValtaVan.Models.Feed;
using ValtaVan.Models.Hash;
using ValtaVan.Models.Version;
using ValtaVan.Mobile.LocalDatabase;
using ValtaVan.UILibrary.Adapters;
using ValtaVan.UILibrary.Authentication;
using ValtaVan.UILibrary.Exceptions;
using ValtaVan.UILibrary.Extensions;
using ValtaVan.UILibrary.Models;
using ValtaVan.UILibrary.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using Plugin.MauiMTAdmob;

namespace ValtaVan.Mobile
{
    public partial class App : Application
    {
        /// <summary>
        /// Local key/value store; entries are read and upserted by string key, such as
        /// "sessioncounter".
        /// </summary>
        private readonly CacheItemDatabase _cacheItemDatabase;
        /// <summary>
        /// Shared bridge object that the constructor fills with callbacks so MainPage can reach
        /// platform features.
        /// </summary>
        private readonly MauiMessenger _mauiMessenger;
        private readonly IDataSyncService _dataSyncService;
        private readonly IDaySelectionService _logSelectionService;
        private readonly IAuthService _authService;
        private readonly IFoodLoggerService _foodLoggerService;
        private readonly IHttpClientHelper _httpHelper;
        private readonly IGlobalUsersService _globalUsersService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IValtaVanService _valtavanService;
        private readonly IStateService _stateService;
        private readonly IPageStackService _pageStackService;

        public App(
            CacheItemDatabase cacheItemDatabase,
            MauiMessenger mauiMessenger,
            IDataSyncService dataSyncService,
            IDaySelectionService logSelectionService,
            IAuthService authService,
            IFoodLoggerService foodLoggerService,
            IHttpClientHelper httpHelper,
            IGlobalUsersService globalUserService,
            IEventAggregator eventAggregator,
            IValtaVanService valtavanService,
            IStateService stateService,
            IPageStackService pageStackService)
        {
            InitializeComponent();
            // Ad plugin settings are applied before anything else, so they are already in place
            // when any page is created.
            CrossMauiMTAdmob.Current.ComplyWithFamilyPolicies = true;
            CrossMauiMTAdmob.Current.UseRestrictedDataProcessing = true;
            // The ad app id is chosen by platform; any non-Android platform gets the iOS id.
            CrossMauiMTAdmob.Current.AdsId = DeviceInfo.Platform == DevicePlatform.Android
              ? "ANDROID_ADMOB_APP_ID" : "IOS_ADMOB_APP_ID";

            _cacheItemDatabase = cacheItemDatabase;
            _dataSyncService = dataSyncService;
            _logSelectionService = logSelectionService;
            _authService = authService;
            _foodLoggerService = foodLoggerService;
            _httpHelper = httpHelper;
            _globalUsersService = globalUserService;
            _eventAggregator = eventAggregator;
            _valtavanService = valtavanService;
            _stateService = stateService;
            _pageStackService = pageStackService;

            _mauiMessenger = mauiMessenger;
            // Sync starts here without being awaited; whoever reads TimestampTask awaits the same
            // running task instead of starting another.
            _mauiMessenger.TimestampTask = _dataSyncService.Initialize();
            _mauiMessenger.SetPaneColorAction = SetPaneColor;
            _mauiMessenger.GetLocalVersionFunc = GetLocalVersion;
            _mauiMessenger.GetRemoteVersionAsyncFunc = GetRemoteVersionAsync;
            _mauiMessenger.OpenInEmailAsyncFunc = OpenInEmailAsync;
            _mauiMessenger.StartupBarcodeScanningAsyncFunc = StartupBarcodeScanningAsync;
            _mauiMessenger.ClickAction = Click;
            // MainPage is created last, so every messenger delegate above is already set when the
            // page receives it.
            MainPage = new MainPage(mauiMessenger);
        }

        protected override Microsoft.Maui.Controls.Window CreateWindow(IActivationState? activationState)
        {
            var window = base.CreateWindow(activationState);

            // Activated and Resumed handlers run their work on the thread pool and discard the
            // task, so the UI thread is not blocked; the called methods marshal back to the main
            // thread where UI access is needed.
            window.Activated += (s, e) => _ = Task.Run(async () => await OnScreenActivatedAsync()
            .ConfigureAwait(false));
            window.Resumed += (s, e) => _ = Task.Run(async () => await OnScreenResumedAsync()
            .ConfigureAwait(false));

            return window;
        }

        /// <summary>
        /// Refreshes the user list only when someone is signed in; being signed out is not an error
        /// and skips all work.
        /// </summary>
        private async Task OnScreenActivatedAsync()
        {
            try
            {
                var isSignedIn = await _authService.IsSignedInAsync().ConfigureAwait(false);
                if (isSignedIn)
                {
                    await _globalUsersService.MakeSureUsersUpToDateAsync().ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                // The log entry includes the signed-in username and the local major.minor version,
                // for example "(name, 2.3)". The original exception is then rethrown.
                var user = await _authService.GetUserAsync().ConfigureAwait(false);
                var localVer = GetLocalVersion();
                // HttpException supplies its own Trace text; any other exception is logged through
                // ToString.
                var trace = ex is HttpException ? (ex as HttpException)!.Trace : ex.ToString();
                await _valtavanService.LogExceptionAsync
                ($"From On Window Activated ({user.Username}, {localVer.Major}.{localVer.Minor})", trace!);
                throw;
            }
        }

        /// <summary>
        /// Order matters: sync first to get the timestamp, then notifications, then the version
        /// gate, then the timestamp broadcast. The last two both depend on the timestamp from the
        /// first step.
        /// </summary>
        private async Task OnScreenResumedAsync()
        {
            try
            {
                var isSignedIn = await _authService.IsSignedInAsync().ConfigureAwait(false);
                if (isSignedIn)
                {
                    var (jsRuntime, navManager, timestamp) = await InitializeServicesAsync().ConfigureAwait(false);
                    await ProcessNotificationsAsync(jsRuntime!).ConfigureAwait(false);
                    await HandleVersionCheckAsync(navManager!, timestamp!).ConfigureAwait(false);
                    await HandleTimestampCheckAsync(timestamp!).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                var user = await _authService.GetUserAsync().ConfigureAwait(false);
                var localVer = GetLocalVersion();
                var trace = ex is HttpException ? (ex as HttpException)!.Trace : ex.ToString();
                await _valtavanService.LogExceptionAsync
                ($"From On Window Resumed ({user.Username}, {localVer.Major}.{localVer.Minor})", trace!);
                throw;
            }
        }

        /// <summary>
        /// Swaps the previous one-hour marker for a new one and judges the previous one. The first
        /// call finds no item, so it returns false. A later call returns true only if more than an
        /// hour passed since the last write.
        /// </summary>
        private async Task<bool> IsStaleStateAsync()
        {
            // The old item must be read before the upsert below replaces its TTL.
            var cacheItem = await _cacheItemDatabase.GetItemAsync("RefreshSuspendedState");

            await _cacheItemDatabase.UpsertItemAsync(new CacheItem
            {
                Key = "RefreshSuspendedState",
                TTL = DateTime.UtcNow.AddHours(1)
            });

            return IsOutdated(cacheItem?.TTL);
        }

        /// <summary>
        /// Restarts the data sync on the main thread, then pulls IJSRuntime and NavigationManager
        /// out of the BlazorWebView's service scope. Each returned value stays null unless its
        /// assignment actually ran.
        /// </summary>
        private async Task<(IJSRuntime?, NavigationManager?, TimestampAndVersion?)> InitializeServicesAsync()
        {
            TimestampAndVersion? timestamp = null;
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // The log cache is cleared before the new sync starts.
                _logSelectionService.DeleteLogCache();
                // Replacing TimestampTask means later readers of the messenger await this fresh
                // sync rather than the one from startup.
                _mauiMessenger.TimestampTask = _dataSyncService.Initialize();
                timestamp = await _mauiMessenger.TimestampTask.ConfigureAwait(false);
            }).ConfigureAwait(false);

            IJSRuntime? jsRuntime = null;
            NavigationManager? navManager = null;
            // JS interop and navigation services belong to the web view's scope, so they are
            // fetched through TryDispatchAsync rather than the app's own container.
            await ((Application.Current!.MainPage as MainPage)!).WebView
                .TryDispatchAsync(service =>
                {
                    jsRuntime = service.GetService<IJSRuntime>();
                    navManager = service.GetService<NavigationManager>();
                }).ConfigureAwait(false);
            return (jsRuntime, navManager, timestamp);
        }

        /// <summary>
        /// Fetches the user's notification feed through JS interop and raises the unseen flag when
        /// at least one item has Is_seen false. Nothing is published when every item is seen or the
        /// feed is empty.
        /// </summary>
        private async Task ProcessNotificationsAsync(IJSRuntime jsRuntime)
        {
            var user = await _authService.GetUserAsync().ConfigureAwait(false);
            var hasUnseenNotifications = false;
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                var notifications = await GetStreamAdapter.GetNotificationFeed(jsRuntime, user.Username, 20, "")
                .ConfigureAwait(false);
                hasUnseenNotifications = notifications.Any(n => !n.Is_seen);
            }).ConfigureAwait(false);

            if (hasUnseenNotifications)
            {
                await MainThread.InvokeOnMainThreadAsync
                (
                    async () =>
                    {
                        _eventAggregator.SetHasUnseenNotifications(true);
                        // A null NotificationItem is published as a bare signal, so subscribers
                        // must not expect a payload.
                        await _eventAggregator
                        .PublishAsync<NotificationItem>(null!)
                        .ConfigureAwait(false);
                    }
                ).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Picks the remote minimum version for the device platform and redirects to
        /// "outdated/version" when IsGreaterThanOrEqualTo returns false. For example, local 2.3
        /// against a remote 2.4 would redirect.
        /// </summary>
        private async Task HandleVersionCheckAsync(NavigationManager navManager, TimestampAndVersion timestamp)
        {
            var localVersion = GetLocalVersion();
            // Only major and minor are compared; the platform type of the local version decides
            // which remote field is read.
            var condition = localVersion.PlatformType == PlatformType.iOS
            ? !localVersion.IsGreaterThanOrEqualTo(timestamp.IosVersion!.Major, timestamp.IosVersion!.Minor)
            : !localVersion.IsGreaterThanOrEqualTo(timestamp.AndroidVersion!.Major, timestamp.AndroidVersion!.Minor);

            if (condition)
            {
                await MainThread.InvokeOnMainThreadAsync
                (
                    () => navManager.NavigateTo("outdated/version", false, false)
                ).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Hands the freshly synced timestamp to subscribers through the event aggregator on the
        /// main thread.
        /// </summary>
        private async Task HandleTimestampCheckAsync(TimestampAndVersion timestamp)
        {
            await MainThread.InvokeOnMainThreadAsync
            (
                async () => await _eventAggregator.PublishAsync(new NewTimestampUpdateEvent
                {
                    Timestamp = timestamp!
                }).ConfigureAwait(false)
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// Opens the scanner as a modal over the current main page; onBarcodeDetected is passed
        /// straight to BarcodeScanner, which decides when to call it.
        /// </summary>
        private async Task StartupBarcodeScanningAsync(Func<string, Task> onBarcodeDetected)
        {
            try
            {
                await Application.Current!.MainPage!.Navigation.PushModalAsync(new BarcodeScanner(onBarcodeDetected));
            }
            catch (Exception ex)
            {
                var trace = ex is HttpException ? (ex as HttpException)!.Trace : ex.ToString();
                await _valtavanService.LogExceptionAsync
                ("From Start Barcodes Scanner", trace!);
                throw;
            }
        }

        /// <summary>
        /// Called from the Blazor side through the messenger; the colour string goes to
        /// Color.FromArgb and replaces the shared "PageBackgroundColor" resource on the main
        /// thread.
        /// </summary>
        private void SetPaneColor(string? color)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // A null colour is passed to FromArgb as an empty string.
                Application.Current!.Resources["PageBackgroundColor"] = Color.FromArgb(color ?? "");
            });
        }

        /// <summary>
        /// Haptic feedback must run on the main thread, so it is queued there without waiting.
        /// </summary>
        private void Click()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                HapticFeedback.Perform(HapticFeedbackType.Click);
            });
        }

        private async Task OpenInBrowserAsync(string url)
        {
            // The Uri is built outside the try, so a malformed url throws without being logged.
            var uri = new Uri(url);
            try
            {
                await Browser.Default.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception ex)
            {
                var trace = ex is HttpException ? (ex as HttpException)!.Trace : ex.ToString();
                await _valtavanService.LogExceptionAsync
                ("From OpenInBrowser", trace!);
                throw;
            }
        }

        private async Task OpenInEmailAsync(string url)
        {
            try
            {
                await Launcher.OpenAsync(new Uri(url));
            }
            catch (Exception ex)
            {
                var trace = ex is HttpException ? (ex as HttpException)!.Trace : ex.ToString();
                await _valtavanService.LogExceptionAsync
                ("From OpenInEmail", trace!);
                throw;
            }
        }

        /// <summary>
        /// Builds the version from the installed app's major and minor numbers; any platform other
        /// than iOS is reported as Android.
        /// </summary>
        private MauiVersionNumber GetLocalVersion()
        {
            var version = AppInfo.Current.Version;
            var platformType = DeviceInfo.Platform == DevicePlatform.iOS ? PlatformType.iOS : PlatformType.Android;

            return new MauiVersionNumber { Major = version.Major, Minor = version.Minor, PlatformType = platformType };
        }

        /// <summary>
        /// Reads both platform versions from "api/remoteversion" and returns only the one for this
        /// device.
        /// </summary>
        private async Task<MauiVersionNumber> GetRemoteVersionAsync()
        {
            try
            {
                var result = await _httpHelper.GetAsync<RemoteVersionResponse>("api/remoteversion");
                return DeviceInfo.Platform == DevicePlatform.iOS ? result!.IosVersion! : result!.AndroidVersion!;
            }
            catch (Exception ex)
            {
                var trace = ex is HttpException ? (ex as HttpException)!.Trace : ex.ToString();
                await _valtavanService.LogExceptionAsync
                ("From Get Remote Version", trace!);
                throw;
            }
        }

        /// <summary>
        /// Raises "sessioncounter" at most once per UTC day. The "sessiondates" set records which
        /// days have already been counted.
        /// </summary>
        private async Task IncrementCounterSessionStateAsync()
        {
            try
            {
                // The day key is the UTC month, day and year joined by underscores, without zero
                // padding.
                var todayKey = $"{DateTime.UtcNow.Month}_{DateTime.UtcNow.Day}_{DateTime.UtcNow.Year}";

                var cacheItem = await _cacheItemDatabase.GetItemAsync("sessiondates");

                // A missing date set starts as an empty JSON array so the deserialize below always
                // has input.
                if (cacheItem is null)
                {
                    var value = JsonConvert.SerializeObject(new HashSet<string>());
                    cacheItem = new CacheItem
                    {
                        Key = "sessiondates",
                        Value = value
                    };
                }

                var dates = JsonConvert.DeserializeObject<HashSet<string>>(cacheItem!.Value)!;
                // A repeat session on the same day returns here, so neither the date set nor the
                // counter changes.
                if (dates.Contains(todayKey))
                {
                    return;
                }

                dates.Add(todayKey);
                var jsonStr = JsonConvert.SerializeObject(dates);
                cacheItem.Value = jsonStr;
                // The date is stored before the counter is raised. If the counter step throws,
                // that day is already marked and will not be counted again.
                await _cacheItemDatabase.UpsertItemAsync(cacheItem);

                var counterCache = await _cacheItemDatabase
                .GetItemAsync("sessioncounter");

                if (counterCache is null)
                {
                    counterCache = new CacheItem
                    {
                        Key = "sessioncounter",
                        Value = "0"
                    };
                }
                // A missing counter starts at "0", so the first counted day stores "1"; the fifth
                // distinct day stores "5".
                var count = int.Parse(counterCache.Value) + 1;
                counterCache.Value = count.ToString();
                await _cacheItemDatabase.UpsertItemAsync(counterCache);
            }
            catch (Exception ex)
            {
                var trace = ex is HttpException ? (ex as HttpException)!.Trace : ex.ToString();
                await _valtavanService.LogExceptionAsync
                ("From Increment Session Counter", trace!);
                throw;
            }
        }

        /// <summary>
        /// Shows a two-step prompt once "sessioncounter" reaches 5, unless "hasleftreview" already
        /// exists.
        /// </summary>
        private async Task CheckIfShouldShowReviewAlert()
        {
            try
            {
                var hasLeftReview = await _cacheItemDatabase
                .GetItemAsync("hasleftreview");

                if (hasLeftReview is not null)
                {
                    return;
                }

                var sessionCounter = await _cacheItemDatabase
                .GetItemAsync("sessioncounter");

                // Fewer than five counted days, or no counter yet, leaves everything unchanged.
                if (sessionCounter is not null && int.Parse(sessionCounter!.Value) >= 5)
                {
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        var love = await Application.Current!.MainPage!.DisplayAlert
                        ("Do you love ValtaVan?", null, "Yes", "No");

                        if (love)
                        {
                            var review = await Application.Current!.MainPage!.DisplayAlert
                            ("Will you leave a review?",
                            "- Helps keep ValtaVan free :)\n- Helps grow community", "Yes", "No");

                            if (review)
                            {
                                try
                                {
                                    // Failures opening the store page are swallowed, so the flags
                                    // below are still written.
                                    await Launcher.OpenAsync
                                    ("https://play.google.com/store/apps/details?id=com.companyname.valtavan");
                                }
                                catch (Exception)
                                { }
                            }
                        }
                    });

                    // Whatever the user answers, "hasleftreview" is stored and both session keys
                    // are removed, so the prompt never appears again.
                    var cacheItem = new CacheItem
                    {
                        Key = "hasleftreview",
                        Value = "true"
                    };
                    await _cacheItemDatabase.UpsertItemAsync(cacheItem);
                    await _cacheItemDatabase.DeleteItemAsync("sessioncounter");
                    await _cacheItemDatabase.DeleteItemAsync("sessiondates");
                }
            }
            catch (Exception ex)
            {
                var trace = ex is HttpException ? (ex as HttpException)!.Trace : ex.ToString();
                await _valtavanService.LogExceptionAsync
                ("From Check If Should Review", trace!);
                throw;
            }
        }

        /// <summary>
        /// Check if 1 hour has passed since the last time the screen was suspended.
        /// </summary>
        private bool IsOutdated(DateTime? ttl)
        {
            // No TTL means there was no earlier marker, which is treated as not stale.
            if (ttl is null)
            {
                return false;
            }
            // DateTime.MinValue is treated as already expired without comparing against the clock.
            if (ttl == DateTime.MinValue)
            {
                return true;
            }
            return DateTime.UtcNow > ttl;
        }
    }
}
