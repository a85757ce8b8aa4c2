/*
 * Asks the user to confirm deleting their account inside a ModalBase. Open shows a warning with
 * Cancel and Delete buttons, and Cancel calls Close. Delete runs OnDeleteAsync, which sets
 * _isDeleteing, awaits the parent's OnClickDelete and then hides the modal. While _isDeleteing is
 * set, the render swaps the warning for a wait message and the buttons for a spinner. Both buttons
 * are bound through EventCallback to this component, so it re-renders after each handler without
 * calling StateHasChanged itself.
 */
using ValtaVan.UILibrary.Components.UI.Modal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ValtaVan.UILibrary.Components.UI
{
    public class DeleteAccountModal : ComponentBase
    {
        [Parameter] public EventCallback OnClickDelete { get; set; }

        bool _isVisable;
        /// <summary>
        /// After OnDeleteAsync sets it, it drives both render branches: wait text in place of the
        /// warning and a spinner in place of the buttons. This stops Delete from being clicked
        /// again while the deletion runs.
        /// </summary>
        bool _isDeleteing;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ModalBase>(0);
            builder.AddAttribute(1, "IsVisible", _isVisable);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                if (_isDeleteing)
                {
                    content.AddMarkupContent(3, "<div style=\"margin:20px;\">Please wait, this may take a while...</div>");
                }
                else
                {
                    content.AddMarkupContent(4, "<div style=\"margin:20px; font-size: var(--md-text);\"><div style=\"color:var(--main); padding-bottom:20px; font-weight: 500;\">CAUTION: Your account data will be permanantly deleted.</div>\r\n            <div style=\"color:var(--main);\">This cannot be undone. Are you sure you want to delete your account?</div></div>");
                }

                content.OpenElement(5, "div");
                content.AddAttribute(6, "style", "margin:20px; display: flex; justify-content: flex-end; align-items: center;");
                if (_isDeleteing)
                {
                    content.AddMarkupContent(7, "<div class=\"spinner-border\" style=\"text-align:center; color: var(--main); margin-left: 20px;\" role=\"status\"></div>");
                }
                else
                {
                    content.OpenElement(8, "button");
                    content.AddAttribute(9, "style", "border-radius:10px; padding:7px 15px; border: none; font-weight: 500;");
                    content.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                    content.AddContent(11, "Cancel");
                    content.CloseElement();
                    content.AddMarkupContent(12, "\r\n            ");
                    content.OpenElement(13, "button");
                    content.AddAttribute(14, "style", "border-radius:10px; padding:7px 15px; border: none; background-color: var(--error); color: var(--error-text); font-weight: 500; margin-left: 15px;");
                    content.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnDeleteAsync));
                    content.AddContent(16, "Delete");
                    content.CloseElement();
                }
                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Calls StateHasChanged directly, so it must be called on the component's dispatcher, for
        /// example from an event handler in the parent.
        /// </summary>
        internal void Open()
        {
            _isVisable = true;
            StateHasChanged();
        }

        internal void Close()
        {
            _isVisable = false;
        }

        /// <summary>
        /// Blazor re-renders this component when the awaited callback first yields. That is why the
        /// spinner and wait text appear while OnClickDelete is still running.
        /// </summary>
        private async Task OnDeleteAsync()
        {
            _isDeleteing = true;
            await OnClickDelete.InvokeAsync();
            Close();
        }
    }
}
