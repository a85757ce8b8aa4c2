/*
 * Renders one food entry as a row: a clickable block with a title, serving text and four nutrient
 * figures, followed by a delete button. BuildRenderTree builds the markup by hand and passes each
 * nutrient to BuildMacroColumn, so the four columns share one layout. A click anywhere in the
 * title and nutrient block raises OnClickEdit, while the button raises OnClickDelete. The parent
 * supplies both callbacks and every displayed value through parameters.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ValtaVan.UILibrary.Components.Profile.Food;

public class UIFoodOverviewItem : ComponentBase
{
    /// <summary>
    /// Added as a valueless attribute to every element, including those written as raw markup
    /// strings, so styles keyed to it apply across the whole row.
    /// </summary>
    private const string ScopeAttribute = "b-doup1lz4u8";

    [Parameter]
    public string Title { get; set; }
    [Parameter]
    public string ServingText { get; set; }
    [Parameter]
    public double Calories { get; set; }
    [Parameter]
    public double Protein { get; set; }
    [Parameter]
    public double Carbs { get; set; }
    [Parameter]
    public double Fat { get; set; }
    [Parameter]
    public EventCallback OnClickDelete { get; set; }
    [Parameter]
    public EventCallback OnClickEdit { get; set; }
    [Parameter]
    public string Class { get; set; } = string.Empty;

    /// <summary>
    /// Sequence numbers are fixed literals that rise through the method, because Blazor's diffing
    /// matches frames by them across renders. Computing or reordering them could make an update
    /// patch the wrong element.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "macro-row " + Class);
        builder.AddAttribute(2, ScopeAttribute);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "macro-row__column");
        // The callback is created with this component as receiver, so the click goes through this
        // component's event handling before OnClickEdit is invoked.
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClickEdit.InvokeAsync()));
        builder.AddAttribute(6, ScopeAttribute);

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "macro-row__title-serving");
        builder.AddAttribute(9, ScopeAttribute);
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "macro-row__title");
        builder.AddAttribute(12, ScopeAttribute);
        builder.AddContent(13, Title);
        builder.CloseElement();
        // These literal whitespace frames keep the spacing between the rendered elements.
        builder.AddMarkupContent(14, "\r\n            ");
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "macro-row__servings");
        builder.AddAttribute(17, ScopeAttribute);
        builder.AddContent(18, "Serving Size: ");
        builder.AddContent(19, ServingText);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(20, "\r\n        ");

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "macro-row__macros");
        builder.AddAttribute(23, ScopeAttribute);
        // Calories gets a null unit, so it shows as a bare number. The others get " g", so a
        // Protein of 12.5 shows as "12.5 g".
        BuildMacroColumn(builder, 24, "macro-row__calories", Calories, null, "Calories");
        builder.AddMarkupContent(25, "\r\n            ");
        BuildMacroColumn(builder, 26, "macro-row__protein", Protein, " g", "Protein");
        builder.AddMarkupContent(27, "\r\n            ");
        BuildMacroColumn(builder, 28, "macro-row__carbs", Carbs, " g", "Carbs");
        builder.AddMarkupContent(29, "\r\n            ");
        BuildMacroColumn(builder, 30, "macro-row__fat", Fat, " g", "Fat");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(31, "\r\n    ");

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "macro-row__buttons");
        builder.AddAttribute(34, ScopeAttribute);
        builder.OpenElement(35, "button");
        builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClickDelete.InvokeAsync()));
        builder.AddAttribute(37, ScopeAttribute);
        builder.AddMarkupContent(38, "<div class=\"macro-row__icon\" style=\"color:var(--main-text);\" " + ScopeAttribute + "><span class=\"fas fa-trash\" " + ScopeAttribute + "></span></div>");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Wraps the column in a region opened at the caller's sequence, which gives the region its own
    /// numbering starting at 0. That is why all four calls can reuse sequences 0 to 12 inside,
    /// while the caller passes distinct outer numbers 24, 26, 28 and 30.
    /// </summary>
    private static void BuildMacroColumn(RenderTreeBuilder builder, int sequence, string valueClass, double value, string unit, string label)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "macros-row__macros-column");
        builder.AddAttribute(2, ScopeAttribute);
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "centered-column");
        builder.AddAttribute(5, ScopeAttribute);
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", valueClass);
        builder.AddAttribute(8, ScopeAttribute);
        // The value is added as an object, so the double appears in its default text form with no
        // rounding.
        builder.AddContent(9, value);
        if (unit != null)
        {
            builder.AddContent(10, unit);
        }
        builder.CloseElement();
        builder.AddMarkupContent(11, "\r\n                    ");
        // The label is inserted as raw markup rather than as escaped text.
        builder.AddMarkupContent(12, "<div " + ScopeAttribute + ">" + label + "</div>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }
}
