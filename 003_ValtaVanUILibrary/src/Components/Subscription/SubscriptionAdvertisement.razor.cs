/*
 * Shows a fixed Premium sales page as one static markup block: a logo header and title, three
 * check-marked features, and Yearly and Monthly price boxes, each with a radio input. The two
 * EventCallback parameters are settable by a parent.
 */
using ValtaVan.UILibrary.Components.UI;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace ValtaVan.UILibrary.Components.Subscription;

public class SubscriptionAdvertisement : ComponentBase
{
    [Parameter]
    public EventCallback GoPremiumMonthly { get; set; }
    [Parameter]
    public EventCallback GoPremiumYearly { get; set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Prices, feature names and labels are literal text in this string, so changing an offer
        // means editing it here. The b-xnqvrdkdik attribute on every element matches this
        // component's scoped CSS selectors, so any element added must carry it to pick up those
        // styles.
        __builder.AddMarkupContent(0, "<div class=\"page\" b-xnqvrdkdik><div class=\"header\" b-xnqvrdkdik><img src=\"_content/ValtaVan.UILibrary/images/valtavan-fat-guy_black.png\" b-xnqvrdkdik>\r\n        <div class=\"header__title\" b-xnqvrdkdik>ValtaVan Premium</div></div>\r\n    <div class=\"hook\" b-xnqvrdkdik><div b-xnqvrdkdik><span class=\"fas fa-check fa-lg\" style=\"color:green; padding:10px;\" b-xnqvrdkdik></span>Access to Nutritionix foods</div>\r\n        <div b-xnqvrdkdik><span class=\"fas fa-check fa-lg\" style=\"color:green; padding:10px;\" b-xnqvrdkdik></span>Barcode scanner</div>\r\n        <div b-xnqvrdkdik><span class=\"fas fa-check fa-lg\" style=\"color:green; padding:10px;\" b-xnqvrdkdik></span>No ads</div></div>\r\n    <div class=\"subscribe-buttons\" b-xnqvrdkdik>" +
            "<div class=\"subscribe-buttons__button\" b-xnqvrdkdik><div style=\"font-weight:bold;\" b-xnqvrdkdik>Yearly</div>\r\n            <div style=\"color:grey; font-size:14px;\" b-xnqvrdkdik><span style=\"font-weight:bold; font-size:16px;\" b-xnqvrdkdik>$59.99</span>/YR</div>\r\n            <div style=\"color:grey; font-size:14px;\" b-xnqvrdkdik><span style=\"font-size:16px; text-decoration:line-through;\" b-xnqvrdkdik>$95.88</span>/YR</div>\r\n            <input type=\"radio\" style=\"margin:5px; color: black;\" b-xnqvrdkdik></div>\r\n        <div class=\"subscribe-buttons__button\" b-xnqvrdkdik><div style=\"font-weight:bold;\" b-xnqvrdkdik>Monthly</div>\r\n            <div style=\"color:grey; font-size:14px;\" b-xnqvrdkdik><span style=\"font-weight:bold; font-size:16px;\" b-xnqvrdkdik>$7.99</span>/YR</div>\r\n            <input type=\"radio\" style=\"margin:5px; color: black;\" b-xnqvrdkdik></div></div></div>");
    }
}
