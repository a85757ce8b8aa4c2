using Microsoft.Maui.Hosting;
using PhoneEssentials;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValtaVan.Tests;

// The phone under the tests: each app gets empty app data, as after a fresh install.
public static class TestPhone
{
    public static MauiApp CreateMauiApp(string appDataDirectory = null)
    {
        Phone.Install(appDataDirectory ?? NewAppDataDirectory());
        return ValtaVan.Mobile.MauiProgram.CreateMauiApp();
    }

    public static string NewAppDataDirectory() => Path.Combine(Path.GetTempPath(), $"valtavan-tests-{Guid.NewGuid():N}");
}
