/*
 * Renders a modal's button row: an optional deny button, then either a confirm button or, while
 * IsLoading is true, a spinner in its place. IsAlert switches both the confirm button's class and
 * the spinner's color between an alert look and a normal look.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ValtaVan.UILibrary.Components.UI.Modal
{
    public partial class ModalBaseButtons : ComponentBase
    {
        private const string CssScope = "b-ocvalivlo2";

        [Parameter] 
        public string ConfirmButtonName { get; set; }
        [Parameter]
        public EventCallback OnConfirm { get; set; }
        [Parameter]
        public string DenyButtonName { get; set; }
        [Parameter]
        public EventCallback OnDeny { get; set; }
        [Parameter]
        public bool IsAlert { get; set; }
        [Parameter]
        public bool IsLoading { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "buttons-container");
            builder.AddAttribute(2, CssScope);

            // A null, empty or whitespace-only DenyButtonName leaves out the deny button, so only
            // the confirm side is shown.
            if (!string.IsNullOrWhiteSpace(DenyButtonName))
            {
                builder.OpenElement(3, "button");
                builder.AddAttribute(4, "class", "buttons-container__button");
                builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDeny.InvokeAsync()));
                builder.AddAttribute(6, CssScope);
                builder.AddContent(7, DenyButtonName);
                builder.CloseElement();
            }

            // While loading, the confirm button is not rendered, so OnConfirm cannot be clicked
            // again; the deny button stays available.
            if (IsLoading)
            {
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "spinner-border");
                builder.AddAttribute(10, "style", "border-width: 1px; margin-right: 28px; margin-left: 30px; " + (IsAlert ? "color: var(--error);" : "color: var(--secondary);"));
                builder.AddAttribute(11, "role", "status");
                builder.AddAttribute(12, CssScope);
                builder.CloseElement();
            }
            else
            {
                // The spinner and button branches use separate sequence numbers, so diffing treats
                // them as different elements when IsLoading changes.
                builder.OpenElement(13, "button");
                // For example, IsAlert true gives "buttons-container__button alert", and false
                // gives "buttons-container__button confirm".
                builder.AddAttribute(14, "class", "buttons-container__button " + (IsAlert ? "alert" : "confirm"));
                builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnConfirm.InvokeAsync()));
                builder.AddAttribute(16, CssScope);
                builder.AddContent(17, ConfirmButtonName);
                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }
}
