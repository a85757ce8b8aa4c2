/*
 * Android launcher activity for the MAUI app, handling the listed configuration changes itself
 * instead of being recreated. After base setup it starts the MT.AdMob plugin with an app ID.
 */
using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.OS;
using Android.Content;
using Plugin.MauiMTAdmob;

namespace ValtaVan.Mobile;
[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
public class MainActivity : MauiAppCompatActivity
{
    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        string adMobAppId = "YOUR_ADMOB_APP_ID";

        // Runs after base.OnCreate, so the plugin receives a fully created activity.
        CrossMauiMTAdmob.Current.Init(this, adMobAppId);
    }
}
