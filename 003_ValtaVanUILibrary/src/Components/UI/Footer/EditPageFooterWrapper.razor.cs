/*
 * Wraps the caller's content in one footer div with a fixed id and class, and adds the scope
 * attribute so the component's isolated styles apply.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ValtaVan.UILibrary.Components.UI.Footer;

public class EditPageFooterWrapper : ComponentBase
{
    private const string ScopeId = "b-8t76ednhde";

    [Parameter]
    public RenderFragment ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", "rerenderElement");
        builder.AddAttribute(2, "class", "footer");
        builder.AddAttribute(3, ScopeId);
        // A null ChildContent leaves the div empty.
        builder.AddContent(4, ChildContent);
        builder.CloseElement();
    }
}
