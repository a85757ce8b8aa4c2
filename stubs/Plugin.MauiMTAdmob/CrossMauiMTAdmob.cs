// Stand-in for the Plugin.MauiMTAdmob package (ad banners); not the real library: it shows no ads.
using Microsoft.Maui.Hosting;

namespace Plugin.MauiMTAdmob;

public static class CrossMauiMTAdmob
{
    public static MauiMTAdmob Current { get; } = new();
}

/// <summary>The ad settings the app makes; kept, and used by nothing since no ad service is reached.</summary>
public class MauiMTAdmob
{
    public bool ComplyWithFamilyPolicies { get; set; }

    public bool UseRestrictedDataProcessing { get; set; }

    public string? AdsId { get; set; }
}

public static class MauiMTAdmobExtensions
{
    public static MauiAppBuilder UseMauiMTAdmob(this MauiAppBuilder builder) => builder;
}
