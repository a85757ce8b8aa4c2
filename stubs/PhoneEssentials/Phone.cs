// Stand-in for the phone under the app: installs the MAUI Essentials the app uses (SecureStorage,
// FileSystem, AppInfo, MainThread, Launcher, Browser, HapticFeedback) and a main-thread dispatcher
// through MAUI's own hooks. Not a device: what a phone would hand to another app is printed and logged.
using System.Reflection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Storage;

namespace PhoneEssentials;

public static class Phone
{
    /// <summary>Setting for AppInfo.Version (e.g. "1.4"); 1.0 when unset.</summary>
    public const string VersionSetting = "VALTAVAN_APP_VERSION";

    private static readonly List<string> _log = [];
    private static MainLoop? _mainLoop;

    /// <summary>What the phone handed on or did, in order: "launcher mailto:…", "browser https://…", "haptic Click".</summary>
    public static IReadOnlyList<string> Log
    {
        get
        {
            lock (_log)
            {
                return [.. _log];
            }
        }
    }

    /// <summary>
    /// Installs the phone: app data (and secure storage) kept in <paramref name="appDataDirectory"/>, the app
    /// version (else the VALTAVAN_APP_VERSION setting, else 1.0), and one main thread that MainThread and
    /// every MAUI dispatcher run on. Calling it again keeps the main thread and moves the storage.
    /// </summary>
    /// <returns>The main thread's dispatcher.</returns>
    public static IDispatcher Install(string appDataDirectory, Version? appVersion = null)
    {
        var directory = Path.GetFullPath(appDataDirectory);
        Directory.CreateDirectory(directory);
        appVersion ??= Version.TryParse(Environment.GetEnvironmentVariable(VersionSetting), out var set)
            ? set : new Version(1, 0);

        _mainLoop ??= new MainLoop();
        var dispatcher = new MainThreadDispatcher(_mainLoop);

        Hook(typeof(FileSystem), "SetCurrent", new PhoneFileSystem(directory));
        Hook(typeof(SecureStorage), "SetDefault", new PhoneSecureStorage(Path.Combine(directory, "secure_storage.json")));
        Hook(typeof(AppInfo), "SetCurrent", new PhoneAppInfo(appVersion));
        Hook(typeof(Launcher), "SetDefault", new PhoneLauncher());
        Hook(typeof(Browser), "SetDefault", new PhoneBrowser());
        Hook(typeof(HapticFeedback), "SetDefault", new PhoneHapticFeedback());
        Hook(typeof(MainThread), "SetCustomImplementation",
            (Func<bool>)(() => _mainLoop.IsCurrent), (Action<Action>)(action => _mainLoop.Post(action)));
        DispatcherProvider.SetCurrent(new MainThreadDispatcherProvider(dispatcher));

        return dispatcher;
    }

    internal static void Record(string entry, bool print = true)
    {
        lock (_log)
        {
            _log.Add(entry);
        }

        if (print)
        {
            Console.WriteLine($"[phone] {entry}");
        }
    }

    /// <summary>Calls MAUI's internal static setter <paramref name="method"/> on <paramref name="type"/>.</summary>
    private static void Hook(Type type, string method, params object[] arguments)
    {
        var setter = type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
            ?? throw new MissingMethodException(type.FullName, method);
        setter.Invoke(null, arguments);
    }
}
