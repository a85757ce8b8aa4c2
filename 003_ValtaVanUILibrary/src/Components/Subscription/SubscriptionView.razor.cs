/*
 * Declares a subscription view whose build step adds nothing to the render tree, so placing it on
 * a page displays no output at all.
 */
using ValtaVan.Models.Authentication;
using ValtaVan.Models.Subscription;
using ValtaVan.UILibrary.Adapters;
using ValtaVan.UILibrary.Components.HomeFeed;
using ValtaVan.UILibrary.Services;
using ValtaVan.UILibrary.Services.Interfaces;
using Microsoft.AspNetCore.Components;

namespace ValtaVan.UILibrary.Components.Subscription
{
    public class SubscriptionView : ComponentBase
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
        }
    }
}
