/*
 * Catches exceptions thrown while rendering child content and shows either the caller's
 * ErrorContent or an ErrorPopup. The boundary records each exception it receives in a list and
 * passes that list to the popup. The popup acts on the first entry after its first render. Token
 * and authorization failures sign the user out and load the sign-in page. Other failures are
 * logged through the service and reported in a confirmation modal, whose button clears caches,
 * resets page stacks and reloads the web view.
 */
using ValtaVan.UILibrary.Adapters;
using ValtaVan.UILibrary.Authentication;
using ValtaVan.UILibrary.Components.UI;
using ValtaVan.UILibrary.Exceptions;
using ValtaVan.UILibrary.Extensions;
using ValtaVan.UILibrary.Services;
using ValtaVan.UILibrary.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace ValtaVan.UILibrary.Components.Error;

public class CustomErrorBoundary : ErrorBoundary
{
    /// <summary>
    /// Holds exceptions in arrival order until Recover clears it. The popup receives this same list
    /// instance as its parameter.
    /// </summary>
    List<Exception> receivedExceptions = new List<Exception>();

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if(CurrentException is null)
        {
            __builder.AddContent(0, ChildContent);
        }
        else
        {
            // A caller-supplied ErrorContent template takes precedence over the built-in popup.
            if(ErrorContent is not null)
            {
                __builder.AddContent(1, ErrorContent(CurrentException));
            }
            else
            {
                __builder.OpenComponent<ErrorPopup>(2);
                __builder.AddAttribute(3, "ReceivedExceptions", receivedExceptions);
                __builder.CloseComponent();
            }
        }
    }

    protected override async Task OnErrorAsync(Exception exception)
    {
        // Every exception is kept, not only the current one, so the popup's ReceivedExceptions[0]
        // is the first exception since the last Recover.
        receivedExceptions.Add(exception);
        await base.OnErrorAsync(exception);
    }

    /// <summary>
    /// Declared with new, so it hides the base Recover instead of overriding it. The list is
    /// cleared only when this method is called through a CustomErrorBoundary-typed reference.
    /// </summary>
    public new void Recover()
    {
        receivedExceptions.Clear();
        base.Recover();
    }
}

public class ErrorPopup : ComponentBase
{
    [Parameter]
    public List<Exception> ReceivedExceptions { get; set; }

    [Inject] private IValtaVanService SelviDorService { get; set; }
    [Inject] private MauiMessenger MauiMessenger { get; set; }
    [Inject] private CustomStateProvider StateProvider { get; set; }
    [Inject] private NavigationManager _navManager { get; set; }
    [Inject] private IPageStackService _pageStackService { get; set; }
    [Inject] private IStateService _stateService { get; set; }
    [Inject] private IDaySelectionService _daySelectionService { get; set; }
    [CascadingParameter] private Task<AuthenticationState> AuthenticationState { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<ConfirmationModal>(0);
        __builder.AddAttribute(1, "ApplyButtonName", "Okay");
        __builder.AddAttribute(2, "OnApply", EventCallback.Factory.Create(this, Close));
        __builder.AddComponentReferenceCapture(3, value => _confirmationModal = (ConfirmationModal)value);
        __builder.CloseComponent();
    }

    /// <summary>
    /// The handling runs once, after the first render, because _confirmationModal is assigned only
    /// by the reference capture during rendering.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if(firstRender)
        {
            var receivedException = ReceivedExceptions[0];

            // Token and authorization failures are not logged. Instead the tab resets to Home, the
            // state provider logs out, and forceLoad true makes the browser do a full load of
            // signin.
            if(receivedException is Microsoft.AspNetCore.Components.WebAssembly.Authentication.AccessTokenNotAvailableException ||
                receivedException is UnauthorizedAccessException)
            {
                _pageStackService.CurrentTab = TabType.Home;
                StateProvider.Logout();
                _navManager.NavigateTo("signin", true);
                return;
            }

            // An HttpException supplies its own Trace text; any other exception is logged as its
            // ToString output.
            var trace = receivedException is HttpException ? ((HttpException)receivedException).Trace : receivedException.ToString();
            try
            {
                var username = (await AuthenticationState).User?.Claims?.ToUser()?.Username ?? string.Empty;
                await SelviDorService.LogExceptionAsync(username, trace);
            }
            catch(Exception)
            {
                // If reading the user or logging the exception fails, the modal shows the raw
                // trace instead of the generic message.
                await _confirmationModal.OpenAsync(trace);
                return;
            }

            await _confirmationModal.OpenAsync("Opps, looks like something went wrong.");
        }

        await base.OnAfterRenderAsync(firstRender);
    }

    /// <summary>
    /// Runs when the user presses Okay: clears the state and day-selection caches, resets the page
    /// stacks, then asks the MAUI messenger to reload the web view.
    /// </summary>
    private void Close()
    {
        _stateService.ClearCaches();
        _daySelectionService.DeleteAllCache();
        _pageStackService.ResetStacks();
        MauiMessenger.ReloadWebView();
    }

    private ConfirmationModal _confirmationModal;
}
