/*
 * Renders a modal as three nested layers: a backdrop, a flex layer and a content box holding
 * ChildContent. Parameters set the visibility, extra backdrop styles and the content background,
 * and backdrop clicks are reported through OnClick.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Diagnostics.CodeAnalysis;

namespace ValtaVan.UILibrary.Components.UI.Modal
{
    public partial class ModalBase : ComponentBase
    {
        private const string CssScope = "b-cdgwe1uj3t";

        [Parameter]
        public RenderFragment ChildContent { get; set; }
        [Parameter]
        public bool IsVisible { get; set; }
        [Parameter]
        public EventCallback OnClick { get; set; }
        [Parameter]
        public string Style { get; set; }
        [Parameter]
        public string BackgroundColor { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal-backdrop");
            // Style comes after the display rule, so a null Style gives "display: block; " when
            // visible, and a display rule inside Style wins because later CSS declarations
            // override earlier ones.
            builder.AddAttribute(2, "style", (IsVisible ? "display: block;" : "display: none;") + " " + Style);
            // The handler sits on the backdrop; DOM clicks inside the content bubble up to it,
            // because nothing here stops propagation.
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClick.InvokeAsync()));
            builder.AddAttribute(4, CssScope);

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "modal-flex");
            builder.AddAttribute(7, CssScope);

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "modal-content");
            // For example, "red" gives "background-color: red;", while null leaves the
            // stylesheet's background in place.
            builder.AddAttribute(10, "style", BackgroundColor != null ? $"background-color: {BackgroundColor};" : "");
            builder.AddAttribute(11, CssScope);
            builder.AddContent(12, ChildContent);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
