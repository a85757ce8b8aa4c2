/*
 * Runs a toggleable dropdown. Clicking the button content flips _show, which adds the "show" class
 * to the menu panel, and the component cascades itself so DropdownMenuItem children can close it.
 * On initialization it loads a JavaScript click module through JSAdapter and registers a .NET
 * reference, so document clicks call OnClickDocument. OnClickDocument closes the menu when
 * IsBodyClick reports true for the captured root element. DisposeAsync removes the handler, then
 * disposes the module and the reference.
 */
using ValtaVan.UILibrary.Adapters;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Threading.Tasks;

namespace ValtaVan.UILibrary.Components.UI.Dropdown;

public class DropdownMenu : ComponentBase, IAsyncDisposable
{
    [Parameter]
    public string DropdownStyle { get; set; }
    [Parameter]
    public string DropdownWidth { get; set; }
    [Parameter]
    public RenderFragment ButtonContent { get; set; }
    [Parameter]
    public RenderFragment MenuItemsContent { get; set; }

    private DotNetObjectReference<DropdownMenu> _jsRef;
    private IJSObjectReference _clickModule;
    private bool _show = false;
    private ElementReference _dropdownRef;

    [Inject]
    public IJSRuntime _jsRuntime { get; set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        // DropdownWidth is appended raw, so it must be a full CSS declaration such as "width:
        // 200px;".
        __builder.AddAttribute(1, "style", "position: relative; height: 100%; " + DropdownWidth);
        // Filled in by the first render and then passed to IsBodyClick for each document click.
        __builder.AddElementReferenceCapture(2, (elementReference) => _dropdownRef = elementReference);
        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "button-style");
        __builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowDropDown));
        __builder.AddContent(6, ButtonContent);
        __builder.CloseElement();
        __builder.AddMarkupContent(7, "\r\n    ");
        __builder.OpenElement(8, "div");
        __builder.AddAttribute(9, "class", "dropdown-style " + (_show ? "show" : ""));
        __builder.AddAttribute(10, "style", DropdownStyle);
        __builder.OpenComponent<CascadingValue<DropdownMenu>>(11);
        __builder.AddAttribute(12, "Value", this);
        __builder.AddAttribute(13, "ChildContent", (RenderFragment)((__builder2) =>
        {
            __builder2.AddContent(14, MenuItemsContent);
        }));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        _clickModule = await JSAdapter.CreateClickModule(_jsRuntime);
        // Created after the module loads and before registration, which passes it to JavaScript;
        // DisposeAsync releases it.
        _jsRef = DotNetObjectReference.Create(this);
        await JSAdapter.SetupClickDocumentHandler(_clickModule, _jsRef);
    }

    [JSInvokable]
    public async Task OnClickDocument()
    {
        bool isBodyClick = await JSAdapter.IsBodyClick(_clickModule, _dropdownRef);
        if (!isBodyClick)
            return;
        _show = false;
        // Called from JavaScript, outside Blazor's event dispatch, so the re-render has to be
        // asked for through InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }

    public async ValueTask DisposeAsync()
    {
        // Null if initialization never got the module, and then there is no handler to remove.
        if (_clickModule != null)
        {
            await JSAdapter.DisposeClickDocumentHandler(_clickModule);
            await _clickModule.DisposeAsync();
            _clickModule = null;
        }

        _jsRef?.Dispose();
        _jsRef = null;
    }

    /// <summary>
    /// Called by items; it closes the menu whatever its current state is.
    /// </summary>
    public async Task HandleDropdownItemClick()
    {
        _show = false;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Toggles, so a second click on the button closes the menu. The re-render follows the
    /// EventCallback on its own.
    /// </summary>
    private void ShowDropDown()
    {
        _show = !_show;
    }
}
