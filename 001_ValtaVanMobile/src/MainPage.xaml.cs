using ValtaVan.UILibrary.Adapters;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Maui.Controls.Xaml;
using Plugin.MauiMTAdmob;
using Plugin.MauiMTAdmob.Extra;
using System.Diagnostics.CodeAnalysis;

namespace ValtaVan.Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ExcludeFromCodeCoverage(Justification = "Too little actual code in here to justify testing.")]
    public partial class MainPage : ContentPage
    {
        private BlazorWebView _webView;

        public MainPage(MauiMessenger mauiMessenger)
        {
            InitializeComponent();
            SetBannerAdId();

            _webView = webView;

            mauiMessenger.SetBannerVisibilityAction = SetBannerVisibility;
            mauiMessenger.HideShieldAction = HideShield;
            mauiMessenger.ShowShieldAction = ShowShield;
            mauiMessenger.ReloadWebViewAction = ReloadWebView;
        }

        public BlazorWebView WebView => _webView;

        private void ReloadWebView()
        {
            var parentLayout = (Grid)webView.Parent;
            parentLayout.Children.Remove(webView);
            var newWebView = new BlazorWebView
            {
                HostPage = "wwwroot/index.html"
            };
            newWebView.RootComponents.Add(new RootComponent
            {
                Selector = "#app",
                ComponentType = typeof(RouterMobile),

            });
            parentLayout.Children.Add(newWebView);
            Grid.SetRow(newWebView, 1);
            webView = newWebView;
            _webView = webView;
        }

        private void HideShield()
        {
            webView.IsVisible = true;
            loadShield.IsVisible = false;
        }

        private void ShowShield()
        {
            webView.IsVisible = false;
            loadShield.IsVisible = true;
        }
        private void SetBannerVisibility(bool isVisible)
        {
            bannerAd.IsVisible = isVisible;
        }

        private void SetBannerAdId()
        {
#if DEBUG
            bannerAd.AdsId = "YOUR_ADMOB_BANNER_UNIT_ID";
#else
            bannerAd.AdsId = "YOUR_ADMOB_BANNER_UNIT_ID";
#endif

        }

        void Banner_AdVOpened(System.Object sender, System.EventArgs e)
                {
                }

                void Banner_AdVImpression(System.Object sender, System.EventArgs e)
                {
                }

                void Banner_AdVClosed(System.Object sender, System.EventArgs e)
                {
                }

                void Banner_AdsClicked(System.Object sender, System.EventArgs e)
                {
                }

                void Banner_AdFailedToLoad(System.Object sender, MTEventArgs e)
                {
                }

                void Banner_AdLoaded(System.Object sender, System.EventArgs e)
                {
                }
    }
}
