/*
 * Renders nothing and, on initialization, navigates to the relative "signin" route client-side,
 * without forcing a page reload and without replacing the current history entry.
 */
using ValtaVan.UILibrary.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.JSInterop;
using System.Threading.Tasks;

namespace ValtaVan.UILibrary.Components.MainLayout;

public class RedirectToLogin : ComponentBase
{
    [Inject]
    NavigationManager Navigation { get; set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
    }

    protected override async Task OnInitializedAsync()
    {
        Navigation.NavigateTo("signin", false, false);
    }
}
