/*
 * Modal editor for one grocery item's name and description, built directly over ModalBase.
 * OpenAsync copies the item's fields into local buffers, and the TextInputs edit those buffers.
 * SubmitAsync writes them back onto the same GroceryItem object only if the name is non-blank,
 * then hides the modal and raises OnSave. Cancel just hides the modal, leaving the item untouched.
 * _groceryItem starts null, so OpenAsync must run before Done is clicked.
 */
using ValtaVan.Models.GroceryList;
using ValtaVan.UILibrary.Components.UI;
using ValtaVan.UILibrary.Components.UI.Modal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ValtaVan.UILibrary.Components.Groceries
{
    public class GroceryItemModal : ComponentBase
    {
        private const string ScopeId = "b-mx0b4o0zwv";
        /// <summary>
        /// One inline style shared by both inputs so they look alike.
        /// </summary>
        private const string InputStyle = "background-color: white; color: var(--main); padding: 0;";

        /// <summary>
        /// Feeds ModalBase's IsVisible. OpenAsync sets it and Close clears it.
        /// </summary>
        private bool _isVisable;
        private string _errorMessage;

        /// <summary>
        /// Edit buffers kept apart from _groceryItem, so cancelling leaves the item as it was.
        /// </summary>
        private string _name;
        private string _description;
        private GroceryItem _groceryItem;

        [Parameter]
        public EventCallback OnSave { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ModalBase>(0);
            builder.AddAttribute(1, "IsVisible", _isVisable);
            builder.AddAttribute(2, "BackgroundColor", "white");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(4, "div");
                content.AddAttribute(5, "class", "body");
                content.AddAttribute(6, ScopeId);

                content.OpenElement(7, "div");
                content.AddAttribute(8, "class", "name");
                content.AddAttribute(9, ScopeId);
                content.OpenComponent<TextInput>(10);
                content.AddAttribute(11, "Style", InputStyle);
                content.AddAttribute(12, "AlignLeft", true);
                content.AddAttribute(13, "Placeholder", "Item Name");
                content.AddAttribute(14, "NoBorder", true);
                content.AddAttribute(15, "Value", _name);
                // Updates only the buffer. The item itself is written in SubmitAsync.
                content.AddAttribute(16, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _name = value));
                content.CloseComponent();
                content.CloseElement();
                content.AddMarkupContent(17, "\r\n        ");

                content.OpenElement(18, "div");
                content.AddAttribute(19, "class", "description");
                content.AddAttribute(20, ScopeId);
                content.OpenComponent<TextInput>(21);
                content.AddAttribute(22, "Style", InputStyle);
                content.AddAttribute(23, "AlignLeft", true);
                content.AddAttribute(24, "Placeholder", "Item Description");
                content.AddAttribute(25, "NoBorder", true);
                content.AddAttribute(26, "Value", _description);
                content.AddAttribute(27, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _description = value));
                content.CloseComponent();
                content.CloseElement();

                // Present only after a failed submit, and cleared again by each OpenAsync.
                if (_errorMessage != null)
                {
                    content.OpenElement(28, "div");
                    content.AddAttribute(29, "class", "error-message");
                    content.AddAttribute(30, ScopeId);
                    content.AddContent(31, _errorMessage);
                    content.CloseElement();
                }
                content.CloseElement();
                content.AddMarkupContent(32, "\r\n    ");

                content.OpenElement(33, "div");
                content.AddAttribute(34, "style", "margin:20px; display: flex; justify-content: flex-end; align-items: center;");
                content.AddAttribute(35, ScopeId);
                content.OpenElement(36, "button");
                content.AddAttribute(37, "style", "border-radius:10px; padding:7px 15px; border: none; font-weight: 500; background-color: var(--main2-text);");
                content.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                content.AddAttribute(39, ScopeId);
                content.AddContent(40, "Cancel");
                content.CloseElement();
                content.AddMarkupContent(41, "\r\n        ");
                content.OpenElement(42, "button");
                content.AddAttribute(43, "style", "border-radius:10px; padding:7px 15px; border: none; background-color: var(--secondary); color: var(--secondary-text); font-weight: 500; margin-left: 15px;");
                content.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitAsync));
                content.AddAttribute(45, ScopeId);
                content.AddContent(46, "Done");
                content.CloseElement();
                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        internal async Task OpenAsync(GroceryItem groceryItem)
        {
            _groceryItem = groceryItem;
            _name = _groceryItem.Name;
            _description = _groceryItem.Description;

            // Drops any error left over from a previous opening.
            _errorMessage = null;
            _isVisable = true;
            // OpenAsync is called from outside via a component reference, so the re-render is
            // requested through InvokeAsync.
            await InvokeAsync(StateHasChanged);
        }

        internal void Close()
        {
            // Sets no render itself. When reached from a button, the EventCallback bound to this
            // component triggers the re-render after the handler finishes.
            _isVisable = false;
        }

        private async Task SubmitAsync()
        {
            // Whitespace-only names count as missing. Returning here keeps the modal open and the
            // item unchanged, and the error appears on the render after the click.
            if (string.IsNullOrWhiteSpace(_name))
            {
                _errorMessage = "A name needs to be provided.";
                return;
            }

            // Mutates the caller's GroceryItem in place. OnSave carries no value, so the parent
            // reads the changes from its own object.
            _groceryItem.Name = _name;
            _groceryItem.Description = _description;

            await InvokeAsync(StateHasChanged);
            // The fields are written before OnSave fires, so the parent's handler already sees the
            // updated item.
            Close();
            await OnSave.InvokeAsync();
        }
    }
}
