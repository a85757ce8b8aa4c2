/*
 * Renders a label beside a text input that binds to an integer Value. The oninput binder parses
 * the typed text into Value, and on each key release FilterInput passes whatever Value was last
 * set to the parent through ValueChanged. Focusing the field selects its text through a JS call
 * that finds the element by _inputId.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using ValtaVan.UILibrary.Adapters;

namespace ValtaVan.UILibrary.Components.UI;

public class IntInput : ComponentBase
{
    private const string CssScope = "b-adhqxpn303";

    [Parameter] public string Label { get; set; }
    [Parameter] public int Value { get; set; }
    [Parameter] public EventCallback<int> ValueChanged { get; set; }
    /// <summary>
    /// Created once per instance and used as the element id that the JS selection call looks up.
    /// </summary>
    private string _inputId = RandomStringGenerator.Create();
    [Inject] private IJSRuntime _jsRuntime { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "int-input");
        builder.AddAttribute(2, CssScope);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "style", "width: 70%; font-size: var(--md-text);");
        builder.AddAttribute(5, CssScope);
        builder.AddContent(6, Label);
        builder.CloseElement();
        builder.AddMarkupContent(7, "\n");

        builder.OpenElement(8, "input");
        builder.AddAttribute(9, "class", "form-control form-control-sm");
        builder.AddAttribute(10, "style", "width:30%; background-color: white; border-radius: 10px; color: var(--main); padding: 0 10px;");
        builder.AddAttribute(11, "id", _inputId);
        builder.AddAttribute(12, "type", "text");
        builder.AddAttribute(13, "pattern", "[0-9]*");
        builder.AddAttribute(14, "placeholder", "0");
        builder.AddAttribute(15, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, FilterInput));
        builder.AddAttribute(16, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, SelectInputText));
        builder.AddAttribute(17, "value", BindConverter.FormatValue(Value));
        builder.AddAttribute(18, "oninput", EventCallback.Factory.CreateBinder(this, (int value) => Value = value, Value));
        // Marks value as the attribute the binder updates, so the renderer keeps the element's
        // text in step with Value.
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(19, CssScope);
        builder.CloseElement();

        builder.CloseElement();
    }

    private async Task SelectInputText()
    {
        await JSAdapter.SelectInputText(_jsRuntime, _inputId);
    }

    /// <summary>
    /// Ignores which key was pressed and raises ValueChanged with the current Value after every key
    /// release.
    /// </summary>
    private async Task FilterInput()
    {
        await ValueChanged.InvokeAsync(Value);
    }
}
