/*
 * Renders a header bar followed by a body div that holds the caller's content. The bar shows
 * either a back button, which raises the parent's OnBack through NavBack, or an empty placeholder
 * when HideBackButton is true. The title comes next, then a second placeholder, so the title
 * always has a slot on each side.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ValtaVan.UILibrary.Components.UI.Header;

public class NavBackHeader : ComponentBase
{
    private const string ScopeId = "b-vrio8ifvts";

    [Parameter]
    public EventCallback OnBack { get; set; }

    [Parameter]
    public string Title { get; set; }

    [Parameter]
    public bool HideBackButton { get; set; }

    [Parameter]
    public Microsoft.AspNetCore.Components.RenderFragment ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "module-header");
        builder.AddAttribute(2, ScopeId);

        // Each branch has its own sequence numbers, 3 to 7 against 8. Toggling HideBackButton
        // therefore replaces one element with the other instead of patching it.
        if (!HideBackButton)
        {
            builder.OpenElement(3, "button");
            builder.AddAttribute(4, "class", "module-header__back-button");
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavBack));
            builder.AddAttribute(6, ScopeId);
            builder.AddMarkupContent(7, "<span class=\"fas fa-angle-left fa-lg\" " + ScopeId + "></span>");
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(8, "<div class=\"module-header__placeholder\" " + ScopeId + "></div>");
        }

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "module-header__title");
        builder.AddAttribute(11, ScopeId);
        builder.AddContent(12, Title);
        builder.CloseElement();

        // The trailing placeholder renders in both cases and mirrors the left slot.
        builder.AddMarkupContent(13, "\r\n    <div class=\"module-header__placeholder\" " + ScopeId + "></div>");
        builder.CloseElement();

        builder.AddMarkupContent(14, "\r\n");

        // The body div is a sibling of the header, not a child, so the component renders two
        // top-level elements.
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "module-body");
        builder.AddAttribute(17, ScopeId);
        builder.AddContent(18, ChildContent);
        builder.CloseElement();
    }

    /// <summary>
    /// If OnBack is unset, awaiting it completes without doing anything.
    /// </summary>
    private async Task NavBack()
    {
        await OnBack.InvokeAsync();
    }
}
