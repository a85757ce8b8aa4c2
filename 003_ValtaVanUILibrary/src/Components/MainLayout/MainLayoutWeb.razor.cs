/*
 * Lays out the web app: it cascades itself to descendants, wraps the page body in
 * CustomErrorBoundary, shows NavFooter to authorized users while ShowNav is true, and overlays a
 * toast for incoming notifications. OnInitialized subscribes to notifications through the event
 * aggregator and Dispose removes the same handler. OnNewNotification resets related cached state
 * and stores the item in _notification, then ShowNotificationMessage renders it and clears it
 * after three seconds. Clicking the toast clears it, hides the footer's home badge, marks
 * notifications as seen and moves to the home notifications page.
 */
using ValtaVan.Models.Extensions;
using ValtaVan.Models.Feed;
using ValtaVan.UILibrary.Components.Error;
using ValtaVan.UILibrary.Components.HomeFeed;
using ValtaVan.UILibrary.Components.UI.Footer;
using ValtaVan.UILibrary.Services;
using ValtaVan.UILibrary.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Threading.Tasks;

namespace ValtaVan.UILibrary.Components.MainLayout;

public class MainLayoutWeb : LayoutComponentBase, IDisposable
{
    [Inject]
    private IStateService _stateService { get; set; }
    [Inject]
    private IDaySelectionService _daySelectionService { get; set; }
    [Inject]
    private IPageStackService _pageStackService { get; set; }
    [Inject]
    private IEventAggregator _eventAggregator { get; set; }

    /// <summary>
    /// Descendants set this through the cascaded layout. It re-renders only when the value changes,
    /// and it switches between the centred layout and the layout with the footer.
    /// </summary>
    public bool ShowNav
    {
        get { return _showNav; }
        set
        {
            if (_showNav == value)
                return;

            _showNav = value;

            StateHasChanged();
        }
    }

    /// <summary>
    /// Set by the image's onerror so the toast shows a user icon instead. Every dismissal resets
    /// it, so the next notification tries its own image again.
    /// </summary>
    private bool _notificationImageFailedToLoad =  false;
    private bool _showNav = false;
    private NotificationItem? _notification = null;
    /// <summary>
    /// Captured only while the footer is rendered, so it stays null until an authorized user sees
    /// the footer; callers use ?. for that case.
    /// </summary>
    private NavFooter? _navFooter;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.AddMarkupContent(0, "<div id=\"backgroundLoad\" class=\"background-load\"></div>\r\n");
        // Cascading the layout itself lets descendants set ShowNav or call
        // TriggerMacroRowDeleteEvent.
        __builder.OpenComponent<CascadingValue<MainLayoutWeb>>(1);
        __builder.AddAttribute(2, "Value", this);
        __builder.AddAttribute(3, "ChildContent", (RenderFragment)((__builder2) =>
        {
            __builder2.OpenElement(4, "main");
            __builder2.OpenElement(5, "div");
            __builder2.AddAttribute(6, "class", "container");
            __builder2.AddAttribute(7, "style", ShowNav ? "" : "justify-content: center;");
            __builder2.OpenElement(8, "div");
            __builder2.AddAttribute(9, "class", "main");
            __builder2.AddAttribute(10, "style", ShowNav ? "" : "margin-left: 0;");
            __builder2.OpenElement(11, "article");
            __builder2.OpenComponent<CustomErrorBoundary>(12);
            __builder2.AddAttribute(13, "ChildContent", (RenderFragment)((__builder3) =>
            {
                __builder3.AddContent(14, Body);
            }));
            __builder2.CloseComponent();
            __builder2.CloseElement();
            __builder2.OpenComponent<AuthorizeView>(15);
            __builder2.AddAttribute(16, "Authorized", (RenderFragment<AuthenticationState>)((context) => (RenderFragment)((__builder3) =>
            {
                if (!ShowNav)
                    return;

                __builder3.OpenElement(17, "div");
                __builder3.AddAttribute(18, "class", "footer");
                __builder3.OpenComponent<NavFooter>(19);
                __builder3.AddComponentReferenceCapture(20, (component) => _navFooter = (NavFooter)component);
                __builder3.CloseComponent();
                __builder3.CloseElement();
            })));
            __builder2.CloseComponent();
            if (_notification != null)
            {
                __builder2.OpenElement(21, "div");
                __builder2.AddAttribute(22, "class", "notification-container");
                // An unknown verb gives null, so the container renders empty and no toast appears,
                // although _notification still holds the item until its timer clears it.
                string? message = GetNotificationMessage(_notification.Verb);
                if (message != null)
                {
                    __builder2.OpenElement(23, "div");
                    __builder2.AddAttribute(24, "class", "notification-item");
                    __builder2.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToNotifications));
                    __builder2.OpenElement(26, "div");
                    __builder2.AddAttribute(27, "class", "notification-item__image");
                    if (!_notificationImageFailedToLoad)
                    {
                        __builder2.OpenElement(28, "img");
                        __builder2.AddAttribute(29, "class", "feed-item__image");
                        __builder2.AddAttribute(30, "src", StringExtensions.ToImageUrl(_notification.Object));
                        __builder2.AddAttribute(31, "onerror", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.ErrorEventArgs>(this, () => { _notificationImageFailedToLoad = true; }));
                        __builder2.CloseElement();
                    }
                    else
                    {
                        __builder2.AddMarkupContent(32, "<div class=\"notification-item__image-none\"><span class=\"fas fa-user fa-3x\"></span></div>");
                    }
                    __builder2.CloseElement();
                    __builder2.OpenElement(33, "div");
                    __builder2.AddAttribute(34, "class", "notification__message");
                    __builder2.OpenElement(35, "span");
                    __builder2.AddAttribute(36, "style", "font-weight:700;");
                    __builder2.AddContent(37, _notification.Object);
                    __builder2.CloseElement();
                    __builder2.AddContent(38, message);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
                __builder2.CloseElement();
            }
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
    }

    /// <summary>
    /// Gives the text placed after the bold Object value. For example, verb "follow" with Object
    /// "user1" reads "user1 followed you". Matching is exact and case-sensitive.
    /// </summary>
    private static string? GetNotificationMessage(string verb)
    {
        return verb switch
        {
            "follow" => " followed you",
            "logpermissionsgranted" => " is sharing logs",
            "logpermissionsrevoked" => " stopped sharing logs",
            "sharegrocery" => " shared groceries",
            _ => null
        };
    }

    protected override void OnInitialized()
    {
        // Dispose passes this same method group to Unsubscribe, so both calls name one handler.
        _eventAggregator.Subscribe<NotificationItem>(OnNewNotification);
    }

    public void Dispose()
    {
        _eventAggregator.Unsubscribe<NotificationItem>(OnNewNotification);
    }

    /// <summary>
    /// Relay for descendants: one calls TriggerMacroRowDeleteEvent on the cascaded layout and every
    /// subscriber here is told. With no subscribers nothing happens.
    /// </summary>
    public event EventHandler? OnMacroRowDelete;
    public void TriggerMacroRowDeleteEvent()
    {
        OnMacroRowDelete?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Before showing the toast, a follow drops the cached profile stats and a log-permission
    /// change sets LogPermissions back to null.
    /// </summary>
    public async void OnNewNotification(NotificationItem notification)
    {
        if (notification == null)
            return;

        if (notification.Verb == "follow")
        {
            _stateService.RemoveProfileStatsCache();
        }

        if (notification.Verb == "logpermissionsrevoked" || notification.Verb == "logpermissionsgranted")
        {
            _daySelectionService.LogPermissions = null;
        }

        // A new item replaces any toast on screen at once.
        _notification = notification;
        await ShowNotificationMessage();
    }

    /// <summary>
    /// Captures the current item and runs on the renderer's context, so both StateHasChanged calls
    /// are allowed. The check after the delay compares references: if A arrives and B follows one
    /// second later, A's timer finds B and returns, and B is cleared three seconds after its own
    /// arrival.
    /// </summary>
    private async Task ShowNotificationMessage()
    {
        var notification = _notification;
        await InvokeAsync(async () =>
        {
            StateHasChanged();
            await Task.Delay(3000);
            // A newer notification keeps showing for its own three seconds.
            if (_notification != notification)
            {
                return;
            }

            // Reset the image flag too, or the next toast would start with the placeholder icon.
            _notificationImageFailedToLoad = false;
            _notification = null;
            StateHasChanged();
        });
    }

    /// <summary>
    /// No StateHasChanged is needed here: as an EventCallback handler on this component, the
    /// re-render that removes the toast follows on its own.
    /// </summary>
    private void NavigateToNotifications()
    {
        _notificationImageFailedToLoad = false;
        _notification = null;
        _navFooter?.HideHomeNotification();
        _eventAggregator.SetHasUnseenNotifications(false);
        _pageStackService.NavigateToPageOnSpecifiedTab<HomeNotificationsPage>(TabType.Home);
    }
}
