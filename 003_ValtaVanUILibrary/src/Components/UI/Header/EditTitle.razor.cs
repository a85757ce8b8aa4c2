/*
 * Renders an editable heading row: a title block, with an optional servings line under it, next to
 * a pen-icon button. IsCenter switches the inline styles of both the row and the title block. Css
 * becomes the title's own style attribute. A click on the icon goes through OnEditAsync to the
 * parent's OnClickEdit callback.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ValtaVan.UILibrary.Components.UI.Header;

public class EditTitle : ComponentBase
{
    private const string ScopeId = "b-lub9ljpl4x";

    [Parameter]
    public string Title { get; set; }

    [Parameter]
    public int? Servings { get; set; }

    [Parameter]
    public string Css { get; set; }

    [Parameter]
    public bool IsCenter { get; set; }

    [Parameter]
    public EventCallback OnClickEdit { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "edit-title");
        // When IsCenter is false, the style attribute gets an empty value rather than being left
        // out.
        builder.AddAttribute(2, "style", IsCenter ? "justify-content: center;" : "");
        builder.AddAttribute(3, ScopeId);

        builder.OpenElement(4, "div");
        // A centered title gets padding that sets it off from the button. Otherwise the block
        // takes 92% of the row, and the button sits in the remaining width.
        builder.AddAttribute(5, "style", IsCenter ? "padding-right: 10px; padding-bottom: 3px;" : "width: 92%;");
        builder.AddAttribute(6, ScopeId);

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "title-overflow");
        builder.AddAttribute(9, "style", Css);
        builder.AddAttribute(10, ScopeId);
        builder.AddContent(11, Title);
        builder.CloseElement();

        // A null Servings leaves out the whole line, while zero still renders as "0 servings".
        if (Servings.HasValue)
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "style", "font-size:var(--md-text); color:var(--secondary-text)");
            builder.AddAttribute(14, ScopeId);
            builder.AddContent(15, Servings);
            builder.AddContent(16, " servings");
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.AddMarkupContent(17, "\r\n    ");

        builder.OpenElement(18, "button");
        builder.AddAttribute(19, ScopeId);

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "edit-title__icon");
        // The handler sits on the inner div, not on the button, so only clicks that land on the
        // icon area start the edit.
        builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnEditAsync));
        builder.AddAttribute(23, ScopeId);
        builder.AddMarkupContent(24, "<span class=\"fas fa-pen\" " + ScopeId + "></span>");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Awaiting InvokeAsync lets the parent's handler finish first. If OnClickEdit is unset, the
    /// call completes without doing anything.
    /// </summary>
    private async Task OnEditAsync()
    {
        await OnClickEdit.InvokeAsync();
    }
}
