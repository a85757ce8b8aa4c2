// Stand-in for the phone under the app: the MAUI Essentials it uses; not a device.
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace PhoneEssentials;

internal sealed class PhoneFileSystem : IFileSystem
{
    public PhoneFileSystem(string appDataDirectory)
    {
        AppDataDirectory = appDataDirectory;
        CacheDirectory = Directory.CreateDirectory(Path.Combine(appDataDirectory, "cache")).FullName;
    }

    public string AppDataDirectory { get; }

    public string CacheDirectory { get; }

    public Task<Stream> OpenAppPackageFileAsync(string filename) =>
        Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

    public Task<bool> AppPackageFileExistsAsync(string filename) =>
        Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
}

/// <summary>Key-value pairs kept in one JSON file in the app's data folder (the phone's keystore is not rebuilt).</summary>
internal sealed class PhoneSecureStorage : ISecureStorage
{
    private readonly string _file;
    private readonly object _gate = new();

    public PhoneSecureStorage(string file)
    {
        _file = file;
    }

    public Task<string?> GetAsync(string key)
    {
        lock (_gate)
        {
            return Task.FromResult(Load().GetValueOrDefault(key));
        }
    }

    public Task SetAsync(string key, string value)
    {
        ArgumentNullException.ThrowIfNull(value);
        lock (_gate)
        {
            var values = Load();
            values[key] = value;
            Save(values);
        }

        return Task.CompletedTask;
    }

    public bool Remove(string key)
    {
        lock (_gate)
        {
            var values = Load();
            var removed = values.Remove(key);
            Save(values);
            return removed;
        }
    }

    public void RemoveAll()
    {
        lock (_gate)
        {
            Save([]);
        }
    }

    private Dictionary<string, string> Load() => File.Exists(_file)
        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(_file)) ?? []
        : [];

    private void Save(Dictionary<string, string> values) => File.WriteAllText(_file, JsonSerializer.Serialize(values));
}

internal sealed class PhoneAppInfo : IAppInfo
{
    public PhoneAppInfo(Version version)
    {
        Version = version;
    }

    /// <summary>
    /// These are fixed values here, where MAUI reads the package name, app name and build from the
    /// installed package.
    /// </summary>
    public string PackageName => "com.companyname.valtavan";

    public string Name => "ValtaVan";

    public Version Version { get; }

    public string VersionString => Version.ToString();

    public string BuildString => "1";

    public AppTheme RequestedTheme => AppTheme.Unspecified;

    public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;

    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;

    /// <summary>
    /// The settings request is only recorded in the log, where MAUI opens the app's page in the
    /// system settings.
    /// </summary>
    public void ShowSettingsUI() => Phone.Record("settings");
}

/// <summary>Hands a URI to "another app": printed and logged, as the phone would pass it on.</summary>
internal sealed class PhoneLauncher : ILauncher
{
    /// <summary>
    /// This always gives true, where MAUI asks the system whether some app can open the URI.
    /// </summary>
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

    public Task<bool> OpenAsync(Uri uri)
    {
        Phone.Record($"launcher {uri}");
        return Task.FromResult(true);
    }

    public Task<bool> OpenAsync(OpenFileRequest request)
    {
        Phone.Record($"launcher file {request.File?.FullPath}");
        return Task.FromResult(true);
    }

    /// <summary>
    /// This always gives true, where MAUI gives false when no app can open the URI.
    /// </summary>
    public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
}

internal sealed class PhoneBrowser : IBrowser
{
    public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
    {
        Phone.Record($"browser {uri}");
        return Task.FromResult(true);
    }
}

internal sealed class PhoneHapticFeedback : IHapticFeedback
{
    public bool IsSupported => true;

    public void Perform(HapticFeedbackType type) => Phone.Record($"haptic {type}", print: false);
}
