/*
 * Renders one empty div whose bottom border, coloured by the --main-outline CSS variable, draws a
 * thin horizontal line between dropdown entries.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace ValtaVan.UILibrary.Components.UI.Dropdown;

public class DropdownMenuDivider : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.AddMarkupContent(0, "<div style=\"border-bottom: 1px solid var(--main-outline);\"></div>");
    }
}
