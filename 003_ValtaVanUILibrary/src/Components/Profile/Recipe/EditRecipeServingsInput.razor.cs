/*
 * Renders a labelled text box for a whole-number servings count and reports each change to the
 * parent. Every input event parses the text through an int binder into Value. Each key release
 * then sends the current Value to ValueChanged and then to NotifyChange, so the parent hears of a
 * keystroke only after the binder has run. Focusing the box asks JavaScript to select its text,
 * found by InputId.
 */
using ValtaVan.UILibrary.Adapters;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;


namespace ValtaVan.UILibrary.Components.Profile.Recipe
{
    public class EditRecipeServingsInput : ComponentBase
    {
        [Parameter]
        public string Label { get; set; }
        [Parameter]
        public string InputId { get; set; }
        [Parameter]
        public int Value { get; set; }
        [Parameter]
        public EventCallback<int> ValueChanged { get; set; }
        [Parameter]
        public EventCallback<int> NotifyChange { get; set; }
        [Inject]
        private IJSRuntime _jsRuntime { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "servings-input");
            builder.AddAttribute(2, "b-6mkihs0ddq");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "style", "width: 70%; font-size: var(--md-text); font-weight: 500; color: var(--main2-text);");
            builder.AddAttribute(5, "b-6mkihs0ddq");
            builder.AddContent(6, Label);
            builder.CloseElement();
            builder.AddMarkupContent(7, "\r\n    ");

            builder.OpenElement(8, "input");
            builder.AddAttribute(9, "class", "form-control form-control-sm");
            builder.AddAttribute(10, "style", "width:30%; background-color: white; border-radius: 10px; color: var(--main); padding: 0 10px; font-weight: 500;");
            builder.AddAttribute(11, "id", InputId);
            builder.AddAttribute(12, "type", "text");
            // The pattern only hints at digits and does not block other characters; only the int
            // binder decides what reaches Value.
            builder.AddAttribute(13, "pattern", "[0-9]*");
            builder.AddAttribute(14, "placeholder", "0");
            // Fires after the oninput binder for the same keystroke. Typing "12" therefore reports
            // 1 and then 12.
            builder.AddAttribute(15, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, () => FilterInput()));
            // Selecting the whole text on focus means the next digit replaces the old count
            // instead of being appended to it.
            builder.AddAttribute(16, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, SelectInputText));
            builder.AddAttribute(17, "value", BindConverter.FormatValue(Value, culture: null));
            builder.AddAttribute(18, "oninput", EventCallback.Factory.CreateBinder(this, (int value) => Value = value, Value, culture: null));
            // Marks that the oninput handler owns "value", so the renderer keeps the DOM text and
            // Value in step.
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(19, "b-6mkihs0ddq");
            builder.CloseElement();

            builder.CloseElement();
        }

        private async Task SelectInputText()
        {
            await JSAdapter.SelectInputText(_jsRuntime, InputId);
        }

        /// <summary>
        /// ValueChanged goes first, so a two-way bound parent already holds the new number when
        /// NotifyChange runs.
        /// </summary>
        private async Task FilterInput()
        {
            await ValueChanged.InvokeAsync(Value);
            await NotifyChange.InvokeAsync(Value);
        }
    }
}
