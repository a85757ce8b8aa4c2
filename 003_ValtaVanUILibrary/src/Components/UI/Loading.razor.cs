/*
 * Renders a centered spinner on the main background. Its output is a single constant markup block,
 * so it never changes between renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ValtaVan.UILibrary.Components.UI
{
    public class Loading : ComponentBase
    {
        [Parameter] public string? TopMargin { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<div style=\"display: flex; align-items: center; justify-content: center; background-color: var(--main);\"><div class=\"spinner-border\" role=\"status\" style=\"margin: 15px\"></div></div>");
        }
    }
}
