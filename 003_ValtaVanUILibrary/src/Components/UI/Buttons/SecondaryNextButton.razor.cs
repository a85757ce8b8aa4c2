/*
 * Renders one button with the next-button class, showing ButtonName as its text, and passes its
 * clicks to the parent's OnClick callback; the component keeps no state of its own.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ValtaVan.UILibrary.Components.UI.Buttons
{
    public partial class SecondaryNextButton : ComponentBase
    {
        private const string CssScope = "b-x5vg3m47la";

        [Parameter]
        public string ButtonName { get; set; }
        [Parameter]
        public EventCallback OnClick { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", "next-button");
            // The click's MouseEventArgs is discarded and OnClick is invoked with no argument; if
            // OnClick is unset, the click does nothing.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClick.InvokeAsync()));
            builder.AddAttribute(3, CssScope);
            builder.AddContent(4, ButtonName);
            builder.CloseElement();
        }
    }
}
