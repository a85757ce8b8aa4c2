/*
 * Renders Message as plain text in one div with medium text size and a 20px margin, serving as a
 * modal's title line.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ValtaVan.UILibrary.Components.UI.Modal
{
    public partial class ModalBaseTitle : ComponentBase
    {
        [Parameter]
        public string Message { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "font-size: var(--md-text); margin: 20px;");
            builder.AddContent(2, Message);
            builder.CloseElement();
        }
    }
}
