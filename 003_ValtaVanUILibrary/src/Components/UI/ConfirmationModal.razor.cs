/*
 * Shows a yes/no prompt inside ModalBase. A parent holds a reference to it and calls OpenAsync
 * with the message, and the prompt renders a ModalBaseTitle above a ModalBaseButtons pair. The
 * buttons go through OnApplyAsync or OnDenyAsync, which await the parent's OnApply or OnDeny
 * callback and then hide the modal. The re-render after each click comes from the event callbacks,
 * which are bound to this component.
 */
using ValtaVan.UILibrary.Components.UI.Modal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ValtaVan.UILibrary.Components.UI
{
    public class ConfirmationModal : ComponentBase
    {
        [Parameter] public string? ApplyButtonName { get; set; }
        [Parameter] public string? DenyButtonName { get; set; }
        [Parameter] public EventCallback OnApply { get; set; }
        [Parameter] public EventCallback OnDeny { get; set; }

        /// <summary>
        /// True only while OnApplyAsync awaits OnApply. It is passed to ModalBaseButtons as
        /// IsLoading, so the buttons can show a busy state during that wait.
        /// </summary>
        private bool _isLoading;
        private bool _isVisable;
        private string? _message;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ModalBase>(0);
            builder.AddAttribute(1, "IsVisible", _isVisable);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<ModalBaseTitle>(3);
                content.AddAttribute(4, "Message", _message);
                content.CloseComponent();
                content.AddMarkupContent(5, "\r\n    ");
                content.OpenComponent<ModalBaseButtons>(6);
                content.AddAttribute(7, "ConfirmButtonName", ApplyButtonName);
                content.AddAttribute(8, "DenyButtonName", DenyButtonName);
                content.AddAttribute(9, "OnConfirm", EventCallback.Factory.Create(this, OnApplyAsync));
                content.AddAttribute(10, "OnDeny", EventCallback.Factory.Create(this, OnDenyAsync));
                content.AddAttribute(11, "IsLoading", _isLoading);
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Clears any loading state before showing the prompt. InvokeAsync lets a caller outside
        /// the renderer's dispatcher trigger the render safely.
        /// </summary>
        internal async Task OpenAsync(string message)
        {
            _message = message;
            _isLoading = false;
            _isVisable = true;
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Only clears the flag. Its callers run from event callbacks bound to this component, and
        /// those re-render it once the handler finishes.
        /// </summary>
        private void Close()
        {
            _isVisable = false;
        }

        private async Task OnApplyAsync()
        {
            _isLoading = true;
            await OnApply.InvokeAsync();
            Close();
            _isLoading = false;
        }

        private async Task OnDenyAsync()
        {
            await OnDeny.InvokeAsync();
            Close();
        }
    }
}
