// Stand-in for the Plugin.MauiMTAdmob package (ad banners); not the real library: it shows no ads.
namespace Plugin.MauiMTAdmob.Extra;

public enum BannerSize
{
    Banner,
    AnchoredAdaptive
}

public class MTEventArgs : EventArgs
{
}
