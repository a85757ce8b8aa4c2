/*
 * Holds delegates that the host app assigns and wrapper methods the screens call. Each wrapper
 * invokes its delegate with ?., so an unassigned slot does nothing: the void ones just return,
 * GetLocalMauiVersion returns null, and the Task ones fall back to a finished task instead of null
 * so callers can still await them.
 */
using ValtaVan.Models.Hash;
using ValtaVan.Models.Version;

namespace ValtaVan.UILibrary.Adapters
{
    // Bridge from the screens to the phone app: the app sets the slots, the screens call the methods.
    public class MauiMessenger
    {
        public Task<TimestampAndVersion> TimestampTask { get; set; }

        public Action<string> SetPaneColorAction { get; set; }
        public Func<MauiVersionNumber> GetLocalVersionFunc { get; set; }
        public Func<Task<MauiVersionNumber>> GetRemoteVersionAsyncFunc { get; set; }
        public Func<string, Task> OpenInEmailAsyncFunc { get; set; }
        public Func<Func<string, Task>, Task> StartupBarcodeScanningAsyncFunc { get; set; }
        public Action ClickAction { get; set; }
        public Action<bool> SetBannerVisibilityAction { get; set; }
        public Action HideShieldAction { get; set; }
        public Action ShowShieldAction { get; set; }
        public Action ReloadWebViewAction { get; set; }

        public void SetPaneColor(string color) => SetPaneColorAction?.Invoke(color);

        public void SetBannerVisability(bool isVisible) => SetBannerVisibilityAction?.Invoke(isVisible);

        public MauiVersionNumber GetLocalMauiVersion() => GetLocalVersionFunc?.Invoke();

        /// <summary>
        /// With no delegate set, callers get a finished task whose result is null, so they must
        /// handle a null version.
        /// </summary>
        public Task<MauiVersionNumber> GetRemoteMauiVersionAsync() => GetRemoteVersionAsyncFunc?.Invoke() ?? Task.FromResult<MauiVersionNumber>(null);

        public Task OpenInEmailAsync(string mailto) => OpenInEmailAsyncFunc?.Invoke(mailto) ?? Task.CompletedTask;

        public Task StartupBarcodeScanningAsync(Func<string, Task> onBarcode) => StartupBarcodeScanningAsyncFunc?.Invoke(onBarcode) ?? Task.CompletedTask;

        public void ClickEffect() => ClickAction?.Invoke();

        public void HideShield() => HideShieldAction?.Invoke();

        public void ReloadWebView() => ReloadWebViewAction?.Invoke();
    }
}
