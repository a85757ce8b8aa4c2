/*
 * Renders a login field with a floating title: while the input has focus or holds text, the
 * placeholder is shown as a title above it instead. Once text is entered, a trailing button
 * appears; for password fields it toggles between masked and plain text, and for other fields it
 * clears the value. Each input event copies the text into InputValue and passes it to the parent
 * through InputValueChanged. Focus and blur only change local styling state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ValtaVan.UILibrary.Components.UI;

public class LoginInput : ComponentBase
{
    private const string CssScope = "b-oiohzfdg6u";

    /// <summary>
    /// Drives the border highlight, the title, and whether the placeholder is hidden; set by the
    /// focus and blur handlers.
    /// </summary>
    private bool InFocus = false;
    /// <summary>
    /// Matters only for password fields, where it switches the input type away from password and
    /// the icon to an open eye.
    /// </summary>
    private bool ShowPlainText = false;

    [Parameter] public EventCallback<string> InputValueChanged { get; set; }
    [Parameter] public string Placeholder { get; set; }
    [Parameter] public string InputValue { get; set; } = string.Empty;
    [Parameter] public bool IsPassword { get; set; }
    [Parameter] public bool IsEmail { get; set; }
    [Parameter] public string Id { get; set; }
    [Parameter] public int MaxLength { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Null-safe, so a null InputValue from the parent is treated as empty.
        bool hasValue = (InputValue?.Length ?? 0) > 0;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "input-container");
        builder.AddAttribute(2, "style", InFocus ? "border: 3px solid var(--secondary);" : "");
        builder.AddAttribute(3, CssScope);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "input-container__column");
        builder.AddAttribute(6, CssScope);

        if (InFocus || hasValue)
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "input-container__title");
            builder.AddAttribute(9, CssScope);
            builder.AddContent(10, Placeholder);
            builder.CloseElement();
        }

        // A shown password with IsEmail also set becomes an email input; otherwise a shown
        // password becomes plain text.
        string inputType = IsPassword && !ShowPlainText ? "password" : IsEmail ? "email" : "text";
        // The Verdana letter spacing applies only to a masked password that has text, so the empty
        // field keeps its normal font.
        string inputStyle = ShowPlainText || !IsPassword || !hasValue ? "" : "font-family: Verdana; letter-spacing: 0.125em;";

        builder.OpenElement(11, "input");
        builder.AddAttribute(12, "id", Id);
        // A MaxLength of zero or below means no limit, so no maxlength attribute is emitted.
        if (MaxLength > 0)
        {
            builder.AddAttribute(13, "maxlength", MaxLength);
        }
        builder.AddAttribute(14, "class", "input-container__input");
        builder.AddAttribute(15, "type", inputType);
        builder.AddAttribute(16, "style", inputStyle);
        builder.AddAttribute(17, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChange));
        builder.AddAttribute(18, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnBlur));
        builder.AddAttribute(19, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, OnFocus));
        builder.AddAttribute(20, "placeholder", InFocus ? "" : Placeholder);
        builder.AddAttribute(21, "value", BindConverter.FormatValue(InputValue));
        builder.AddAttribute(22, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => InputValue = value, InputValue));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(23, CssScope);
        builder.CloseElement();

        builder.CloseElement();

        if (hasValue)
        {
            builder.OpenElement(36, "button");
            builder.AddAttribute(37, "class", "input-container__button");
            builder.AddAttribute(38, "onmouseup", EventCallback.Factory.Create<MouseEventArgs>(this, ClickButton));
            builder.AddAttribute(39, CssScope);
            builder.OpenElement(40, "span");
            builder.AddAttribute(41, "class", "fas " + (IsPassword ? (ShowPlainText ? "fa-eye" : "fa-eye-slash") : "fa-x") + " fa-lg");
            builder.AddAttribute(42, CssScope);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Runs on each input event and forwards the new text to the parent right away.
    /// </summary>
    private async Task OnChange(ChangeEventArgs e)
    {
        InputValue = e.Value.ToString();
        await InputValueChanged.InvokeAsync(InputValue);
    }

    private void OnBlur()
    {
        InFocus = false;
    }

    private void OnFocus()
    {
        InFocus = true;
    }

    /// <summary>
    /// Password fields only flip visibility. Other fields clear the local value to an empty string
    /// but pass null to the parent, so the parent must accept null.
    /// </summary>
    private async Task ClickButton()
    {
        if (IsPassword)
        {
            ShowPlainText = !ShowPlainText;
        }
        else
        {
            InputValue = string.Empty;
            await InputValueChanged.InvokeAsync(null);
        }
    }
}
