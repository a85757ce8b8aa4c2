// Stand-in for the Plugin.MauiMTAdmob package (ad banners); not the real library: it shows no ads.
using Microsoft.Maui.Controls;
using Plugin.MauiMTAdmob.Extra;

namespace Plugin.MauiMTAdmob.Controls;

/// <summary>An ad banner that loads no ad: an empty view whose events never fire.</summary>
public class MTAdView : View
{
    public string? AdsId { get; set; }

    public BannerSize AdSize { get; set; }

#pragma warning disable CS0067 // no ad service, so no ad event
    public event EventHandler? AdsClicked;
    public event EventHandler? AdsClosed;
    public event EventHandler? AdsImpression;
    public event EventHandler? AdsLoaded;
    public event EventHandler? AdsOpened;
    public event EventHandler<MTEventArgs>? AdsFailedToLoad;
#pragma warning restore CS0067
}
