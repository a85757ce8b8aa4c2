/*
 * Covers the screen with a message and a spinner inside ModalBase until code calls CloseAsync. It
 * has no buttons, so the user can't dismiss it.
 */
using ValtaVan.UILibrary.Components.UI.Modal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ValtaVan.UILibrary.Components.UI
{
    public class LoadingModal : ComponentBase
    {
        private bool _isVisable;
        private string _messageToDisplay = string.Empty;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ModalBase>(0);
            builder.AddAttribute(1, "IsVisible", _isVisable);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(3, "div");
                content.AddAttribute(4, "style", "border:none; padding:20px; display: flex; justify-content: space-between; align-items: center;");
                content.OpenElement(5, "div");
                content.AddContent(6, _messageToDisplay);
                content.CloseElement();
                content.AddMarkupContent(7, "\r\n        <div class=\"spinner-border\" role=\"status\"></div>");
                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// InvokeAsync runs StateHasChanged on the component's dispatcher, so this can be awaited
        /// from code running outside it, for example after background work.
        /// </summary>
        internal async Task OpenAsync(string message)
        {
            _isVisable = true;
            _messageToDisplay = message;

            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Keeps the last message, and the next OpenAsync replaces it.
        /// </summary>
        internal async Task CloseAsync()
        {
            _isVisable = false;

            await InvokeAsync(StateHasChanged);
        }
    }
}
