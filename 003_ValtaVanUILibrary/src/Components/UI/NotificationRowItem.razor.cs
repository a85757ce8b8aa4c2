/*
 * Renders a notification row with the user's avatar and the caller's ChildContent beside it; only
 * the avatar area raises OnClicked. If the image fails to load, the browser's error event sets a
 * flag, and the re-render swaps in a generic user icon.
 */
using ValtaVan.Models.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ValtaVan.UILibrary.Components.UI
{
    public class NotificationRowItem : ComponentBase
    {
        private const string ScopeId = "b-4sl5om2tur";

        [Parameter]
        public string Username { get; set; }
        [Parameter]
        public bool HighlightBackground { get; set; }
        [Parameter]
        public EventCallback OnClicked { get; set; }
        [Parameter]
        public RenderFragment ChildContent { get; set; }
        /// <summary>
        /// Set by the img onerror handler and never cleared in this component, so once the image
        /// fails, the placeholder stays for this instance even if Username changes.
        /// </summary>
        bool _imageFailedToLoad;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "notification-item");
            builder.AddAttribute(2, "style", HighlightBackground ? "background-color:var(--primary);" : "");
            builder.AddAttribute(3, ScopeId);

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "notification-item__image");
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClicked.InvokeAsync()));
            builder.AddAttribute(7, ScopeId);
            if (!_imageFailedToLoad)
            {
                builder.OpenElement(8, "img");
                builder.AddAttribute(9, "class", "feed-item__image");
                // The image URL is built by the ToImageUrl extension from Username.
                builder.AddAttribute(10, "src", Username.ToImageUrl());
                // Handling the error through an EventCallback triggers a re-render, which then
                // takes the placeholder branch below.
                builder.AddAttribute(11, "onerror", EventCallback.Factory.Create<ErrorEventArgs>(this, () => { _imageFailedToLoad = true; }));
                builder.AddAttribute(12, ScopeId);
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(13, "<div class=\"notification-item__image-none\" " + ScopeId + "><span class=\"fas fa-user fa-3x\" " + ScopeId + "></span></div>");
            }
            builder.CloseElement();

            // ChildContent follows the avatar container inside the same row div, so the caller
            // supplies the notification text.
            builder.AddContent(15, ChildContent);
            builder.CloseElement();
        }
    }
}
