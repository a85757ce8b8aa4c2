/*
 * Code-behind for a page shown when the app version is out of date. On initialization it hides the
 * layout's navigation, reads the local version synchronously and awaits the remote one. Its store
 * method sends the user to the store listing that matches the local platform.
 */
using ValtaVan.UILibrary.Adapters;
using ValtaVan.UILibrary.Components.MainLayout;
using ValtaVan.Models.Version;
using Microsoft.AspNetCore.Components;

using System.Threading.Tasks;

namespace ValtaVan.UILibrary.Components.Version
{
    public partial class OutdatedVersionPage
    {
        private MauiVersionNumber _localVersion;
        private MauiVersionNumber _remoteVersion;

        [Inject]
        private MauiMessenger _mauiMessenger { get; set; }

        [Inject]
        private NavigationManager _navManager { get; set; }

        [CascadingParameter]
        public MainLayoutWeb MainLayout { get; set; }

        protected override async Task OnInitializedAsync()
        {
            MainLayout.ShowNav = false;
            _localVersion = _mauiMessenger.GetLocalMauiVersion();
            _remoteVersion = await _mauiMessenger.GetRemoteMauiVersionAsync();
        }

        private void GoToAppStore()
        {
            // Platforms other than iOS and Android navigate nowhere. The two false arguments leave
            // forceLoad and replace off.
            if (_localVersion.PlatformType == PlatformType.iOS)
                _navManager.NavigateTo("https://apps.apple.com/us/app/valtavan/id6447995502", false, false);
            else if (_localVersion.PlatformType == PlatformType.Android)
                _navManager.NavigateTo("https://play.google.com/store/apps/details?id=com.companyname.valtavan", false, false);
        }
    }
}
