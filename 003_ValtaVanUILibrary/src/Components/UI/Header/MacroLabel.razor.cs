/*
 * Renders a fixed header row: a "Name" label, then the labels Cal, F (g), C (g) and P (g). All of
 * it comes from one markup string with the scope attribute written into every tag.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ValtaVan.UILibrary.Components.UI.Header;
public class MacroLabel : ComponentBase
{
    private const string ScopeId = "b-gsfbcu1p7j";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // There are no parameters, so this markup is the same on every render and is diffed as a
        // single unit.
        builder.AddMarkupContent(0,
            "<div class=\"macro-label\" " + ScopeId + ">" +
            "<div class=\"macro-label__name\" " + ScopeId + ">Name</div>\r\n    " +
            "<div class=\"macro-label__macros\" " + ScopeId + ">" +
            "<div " + ScopeId + ">Cal</div>\r\n        " +
            "<div " + ScopeId + ">F (g)</div>\r\n        " +
            "<div " + ScopeId + ">C (g)</div>\r\n        " +
            "<div " + ScopeId + ">P (g)</div>" +
            "</div></div>");
    }
}
