/*
 * Frames one step of the sign-up flow: a back button, an optional title and subtitle, the caller's
 * content, an optional error line and an optional next button. Both buttons only forward to the
 * parent's OnBack and OnNext callbacks, so the parent owns navigation and validation. While OnNext
 * runs, the next button is swapped for a spinner.
 */
using ValtaVan.UILibrary.Components.UI;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ValtaVan.UILibrary.Components.Landing
{
    public class SignUpStep : ComponentBase
    {
        [Parameter] public EventCallback OnBack { get; set; }
        [Parameter] public EventCallback OnNext { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }
        /// <summary>
        /// A null ButtonName hides the next button entirely, so such a step can only be left
        /// through the back button.
        /// </summary>
        [Parameter] public string ButtonName { get; set; } = null;
        [Parameter] public string Title { get; set; } = null;
        [Parameter] public string Subtitle { get; set; } = null;
        /// <summary>
        /// Rendered below the child content whenever it is non-null; the parent controls it through
        /// this parameter.
        /// </summary>
        [Parameter] public string ErrorMessage { get; set; } = null;

        /// <summary>
        /// Only NextStep toggles this flag, and it is private, so a parent cannot show the spinner
        /// on its own.
        /// </summary>
        private bool _loadingButton = false;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container");
            builder.AddAttribute(2, "b-3zfimmc42c");

            builder.OpenElement(3, "button");
            builder.AddAttribute(4, "class", "back-button");
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BackStep));
            builder.AddAttribute(6, "b-3zfimmc42c");
            builder.AddMarkupContent(7, "<span class=\"fas fa-angle-left fa-lg\" b-3zfimmc42c></span>");
            builder.CloseElement();
            builder.AddMarkupContent(8, "\r\n    ");

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "body");
            builder.AddAttribute(11, "b-3zfimmc42c");

            if (Title != null)
            {
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "title");
                builder.AddAttribute(14, "b-3zfimmc42c");
                builder.AddContent(15, Title);
                builder.CloseElement();
            }

            if (Subtitle != null)
            {
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "sub-title");
                builder.AddAttribute(18, "b-3zfimmc42c");
                builder.AddContent(19, Subtitle);
                builder.CloseElement();
            }

            // ChildContent is placed between the headings and the error line; a null fragment
            // renders nothing.
            builder.AddContent(20, ChildContent);

            if (ErrorMessage != null)
            {
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "style", "color:var(--error); font-size: var(--md-text); padding-top: 10px;");
                builder.AddAttribute(23, "b-3zfimmc42c");
                builder.AddContent(24, ErrorMessage);
                builder.CloseElement();
            }

            if (ButtonName != null)
            {
                // The spinner takes the button's place rather than disabling it, so no second
                // click can reach NextStep while OnNext runs.
                if (_loadingButton)
                {
                    builder.AddMarkupContent(25, "<div class=\"spinner-button\" b-3zfimmc42c><div class=\"spinner-border\" style=\"height: 22px; width: 22px; border-width: 2px;\" role=\"status\" b-3zfimmc42c></div></div>");
                }
                else
                {
                    builder.OpenElement(26, "button");
                    builder.AddAttribute(27, "class", "next-button");
                    builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextStep));
                    builder.AddAttribute(29, "b-3zfimmc42c");
                    builder.AddContent(30, ButtonName);
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        async Task BackStep()
        {
            // Awaiting the parent's callback lets the event pipeline re-render once the parent has
            // finished handling the back action.
            await OnBack.InvokeAsync();
        }

        async Task NextStep()
        {
            // The first await re-renders with the spinner in place of the button, and the spinner
            // stays until OnNext's task finishes.
            _loadingButton = true;
            await OnNext.InvokeAsync();
            // After this line the event handling re-renders the component, which brings the next
            // button back.
            _loadingButton = false;
        }
    }
}
