/*
 * Renders one dropdown entry as a button. On mouse-down it first closes the cascaded DropdownMenu
 * and then runs the caller's OnClick, so the menu is already closing when that handler starts.
 */
using ValtaVan.UILibrary.Adapters;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Threading.Tasks;

namespace ValtaVan.UILibrary.Components.UI.Dropdown;

public class DropdownMenuItem : ComponentBase
{
    [CascadingParameter]
    public DropdownMenu DropdownMenu { get; set; }
    [Parameter]
    public string Style { get; set; }
    [Parameter]
    public RenderFragment ChildContent { get; set; }
    [Parameter]
    public EventCallback OnClick { get; set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "button");
        __builder.AddAttribute(1, "class", "dropdown-button");
        __builder.AddAttribute(2, "style", Style);
        __builder.AddAttribute(3, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, OnClickItem));
        __builder.AddContent(4, ChildContent);
        __builder.CloseElement();
    }

    private async Task OnClickItem()
    {
        // Needs an enclosing DropdownMenu. Without one the cascaded value is null, this call
        // throws, and OnClick never runs.
        await this.DropdownMenu.HandleDropdownItemClick();
        // An unset OnClick is a default EventCallback, and invoking it does nothing.
        await this.OnClick.InvokeAsync();
    }
}
