/*
 * Confirms a deletion that affects other items by listing their names inside ModalBase. A parent
 * calls Open with the names. The body shows an optional lead sentence built from ItemNameDeleting,
 * one line per name and an optional PostMessage, followed by a deny button and an apply button.
 * OnApplyAsync shows a spinner in place of the apply button while it awaits OnApply, then hides
 * the modal. OnDenyAsync hides it before awaiting OnDeny. The re-render after either handler comes
 * from the EventCallback bound to this component.
 */
using ValtaVan.UILibrary.Components.UI.Modal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ValtaVan.UILibrary.Components.UI
{
    public class ListConfirmationModel : ComponentBase
    {
        [Parameter] public string? ApplyButtonName { get; set; }
        [Parameter] public string? DenyButtonName { get; set; }
        [Parameter] public string? ItemNameDeleting { get; set; }
        [Parameter] public string? PostMessage { get; set; }
        [Parameter] public EventCallback OnApply { get; set; }
        [Parameter] public EventCallback OnDeny { get; set; }

        private bool _loading;
        private bool _isVisable;
        /// <summary>
        /// Starts empty, so a render before Open lists no names.
        /// </summary>
        private IReadOnlyList<string> _names = Array.Empty<string>();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ModalBase>(0);
            builder.AddAttribute(1, "IsVisible", _isVisable);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(3, "div");
                content.AddAttribute(4, "style", "margin: 20px; font-size: var(--md-text);");
                // Example: with ItemNameDeleting set to "Soup", this renders: Deleting "Soup" will
                // remove the recipe from these plans:, with the quoted name in a bold span.
                if (ItemNameDeleting != null)
                {
                    content.OpenElement(5, "div");
                    content.AddAttribute(6, "style", "padding-bottom: 15px;");
                    content.AddContent(7, "Deleting ");
                    content.OpenElement(8, "span");
                    content.AddAttribute(9, "style", "margin: 0 2px; font-weight: 500;");
                    content.AddContent(10, "\"");
                    content.AddContent(11, ItemNameDeleting);
                    content.AddContent(12, "\"");
                    content.CloseElement();
                    content.AddContent(13, " will remove the recipe from these plans:");
                    content.CloseElement();
                }
                // Each pass through the loop reuses sequence numbers 14 to 16. Without keys,
                // Blazor's diff matches these repeated entries by their position in the list.
                foreach (var name in _names)
                {
                    content.OpenElement(14, "div");
                    content.AddAttribute(15, "style", "font-weight:500; color:var(--main);");
                    content.AddContent(16, name);
                    content.CloseElement();
                }
                if (PostMessage != null)
                {
                    content.OpenElement(17, "div");
                    content.AddAttribute(18, "style", "padding-top: 10px;");
                    content.AddContent(19, PostMessage);
                    content.CloseElement();
                }
                content.CloseElement();
                content.AddMarkupContent(20, "\r\n    ");
                content.OpenElement(21, "div");
                content.AddAttribute(22, "style", "margin: 20px; display: flex; justify-content: flex-end;");
                content.OpenElement(23, "button");
                content.AddAttribute(24, "style", "border-radius:10px; padding:7px 15px; font-weight: 500; border: none;");
                content.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnDenyAsync));
                content.AddContent(26, DenyButtonName);
                content.CloseElement();
                // The deny button stays clickable while loading. Only the apply button turns into
                // a spinner, which blocks a second apply.
                if (_loading)
                {
                    content.AddMarkupContent(27, "<div class=\"spinner-border\" style=\"border-width: 1px; margin-right: 10px; margin-left: 25px; color:var(--secondary);\" role=\"status\"></div>");
                }
                else
                {
                    content.OpenElement(28, "button");
                    content.AddAttribute(29, "style", "border-radius:10px; padding:7px 15px; margin-left: 15px; background-color: var(--secondary); color: var(--main); font-weight: 500; border: none;");
                    content.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnApplyAsync));
                    content.AddContent(31, ApplyButtonName);
                    content.CloseElement();
                }
                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Stores the list reference as given and clears any _loading left from an earlier apply.
        /// StateHasChanged is called directly, so this must run on the component's dispatcher.
        /// </summary>
        internal void Open(IReadOnlyList<string> names)
        {
            _names = names;
            _loading = false;
            _isVisable = true;
            StateHasChanged();
        }

        private void Close()
        {
            _isVisable = false;
        }

        private async Task OnApplyAsync()
        {
            _loading = true;
            await OnApply.InvokeAsync();
            Close();
        }

        /// <summary>
        /// The visibility flag is cleared before OnDeny runs, whereas apply waits for its callback
        /// to finish first.
        /// </summary>
        private async Task OnDenyAsync()
        {
            Close();
            await OnDeny.InvokeAsync();
        }
    }
}
