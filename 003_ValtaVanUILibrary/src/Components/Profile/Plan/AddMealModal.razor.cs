/*
 * Shows a modal for renaming a MealViewItem: OpenAsync loads the item's current name and makes the
 * dialog visible, the text input keeps the edited name in a field, and the save button checks it
 * before writing it back. A blank or whitespace name shows an error and keeps the dialog open; a
 * valid name is copied onto the item, the dialog closes and OnSave receives the new name.
 * ModalBase's OnClick is wired to Close, which hides the dialog without saving.
 */
using ValtaVan.UILibrary.Components.UI;
using ValtaVan.UILibrary.Components.UI.Modal;
using ValtaVan.UILibrary.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ValtaVan.UILibrary.Components.Profile.Plan
{
    public class AddMealModal : ComponentBase
    {
        [Parameter]
        public EventCallback<string> OnSave { get; set; }

        /// <summary>
        /// Passed to ModalBase on every render; only OpenAsync sets it, and Close clears it.
        /// </summary>
        private bool _isVisable;

        private string _errorMessage;
        private string _name;
        /// <summary>
        /// The item being edited; OpenAsync must run before SubmitAsync, because saving writes to
        /// this field.
        /// </summary>
        private MealViewItem _meal;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ModalBase>(0);
            builder.AddAttribute(1, "IsVisible", _isVisable);
            builder.AddAttribute(2, "OnClick", EventCallback.Factory.Create(this, Close));
            builder.AddAttribute(3, "ChildContent", (RenderFragment)BuildModalContent);
            builder.CloseComponent();
        }

        private void BuildModalContent(RenderTreeBuilder content)
        {
            content.OpenElement(4, "div");
            // Keeps clicks inside the content from propagating to the click handlers of outer
            // elements, so typing or pressing save does not also trigger them.
            content.AddEventStopPropagationAttribute(5, "onclick", true);

            content.OpenElement(6, "div");
            content.AddAttribute(7, "style", "display:flex; width:100%;");

            // Meal name input
            content.OpenElement(8, "div");
            content.AddAttribute(9, "style", "width:100%; padding-right:10px;");
            content.OpenComponent<TextInput>(10);
            content.AddAttribute(11, "Style", "background-color: var(--main2-text);");
            content.AddAttribute(12, "NoBorder", true);
            content.AddAttribute(13, "Placeholder", "Enter meal name...");
            content.AddAttribute(14, "Value", _name);
            // A manual two-way binding: every change from the input replaces _name, and the item
            // itself is only changed on save.
            content.AddAttribute(15, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _name = value; }));
            content.CloseComponent();
            content.CloseElement();
            content.AddMarkupContent(16, "\r\n            ");

            // Save button
            content.OpenElement(17, "button");
            content.AddAttribute(18, "style", "color:var(--main-text); border:none; background-color: var(--main2-text); padding:0; margin:10px;");
            content.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitAsync));
            content.AddMarkupContent(20, "<span class=\"fas fa-floppy-disk fa-2x\" style=\"color: var(--main);\"></span>");
            content.CloseElement();
            content.CloseElement();

            if (_errorMessage != null)
            {
                content.OpenElement(21, "div");
                content.AddAttribute(22, "style", "margin:0; padding: 5px 10px; background-color: var(--error); color: var(--error-text);");
                content.AddContent(23, _errorMessage);
                content.CloseElement();
            }
            content.CloseElement();
        }

        /// <summary>
        /// Clears any error left from an earlier attempt and copies the name, so closing without
        /// saving leaves the item unchanged.
        /// </summary>
        internal async Task OpenAsync(MealViewItem meal)
        {
            _meal = meal;
            _name = _meal.Name;
            _errorMessage = null;
            _isVisable = true;
            await InvokeAsync(StateHasChanged);
        }
        internal void Close()
        {
            _isVisable = false;
        }

        private async Task SubmitAsync()
        {
            // Whitespace-only names count as blank, so three spaces fail; the message stays until
            // OpenAsync runs again.
            if (string.IsNullOrWhiteSpace(_name))
            {
                _errorMessage = "The meal name cannot be blank.";
                return;
            }

            _meal.Name = _name;

            // Renders with the new name before hiding the dialog; OnSave runs last, so the parent
            // sees the item already renamed and the dialog closed.
            await InvokeAsync(StateHasChanged);

            Close();

            await OnSave.InvokeAsync(_name);
        }
    }
}
