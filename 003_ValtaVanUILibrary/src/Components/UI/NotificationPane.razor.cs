/*
 * Shows one timed message banner, at the top or bottom, optionally orange and with a check mark,
 * and renders nothing while no message is set. Callers hold a reference to the component and call
 * ShowMessage. Each call replaces any current message and restarts the timer, and only the latest
 * call clears the banner.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ValtaVan.UILibrary.Components.UI
{
    public class NotificationPane : ComponentBase
    {
        private const string ScopeId = "b-9x8bn59zg5";

        [Parameter]
        public bool ShowCheckMark { get; set; } = false;
        [Parameter]
        public bool ShowOnBottom { get; set; } = false;
        [Parameter]
        public bool IsOrange { get; set; } = false;
        /// <summary>
        /// Belongs to the latest ShowMessage call; cancelling it stops that call's timer.
        /// </summary>
        private CancellationTokenSource? _cancellationTokenSource;
        string? _message;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (_message == null)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", ShowOnBottom ? "notification-container__bottom" : "notification-container__top");
            builder.AddAttribute(2, ScopeId);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "notification-display");
            builder.AddAttribute(5, "style", IsOrange ? "background-color: var(--secondary)" : "");
            builder.AddAttribute(6, ScopeId);
            if (ShowCheckMark)
            {
                builder.OpenElement(7, "span");
                builder.AddAttribute(8, "class", "fas fa-check fa-lg " + (IsOrange ? "" : "style-checkmark"));
                builder.AddAttribute(9, "style", "margin-right: 10px;");
                builder.AddAttribute(10, ScopeId);
                builder.CloseElement();
            }
            builder.AddContent(11, _message);
            builder.CloseElement();

            builder.CloseElement();
        }

        public async Task ShowMessage(string message, int delay)
        {
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource = new CancellationTokenSource();
            CancellationToken token = _cancellationTokenSource.Token;
            // Clearing the message and rendering first removes the old banner, so even a repeated
            // identical message is drawn anew.
            _message = null;
            // InvokeAsync lets ShowMessage be called from outside the renderer's synchronization
            // context.
            await InvokeAsync(StateHasChanged);
            _message = message;
            await InvokeAsync(StateHasChanged);

            // A cancelled wait throws TaskCanceledException, which is swallowed so the superseded
            // call returns without clearing the newer message.
            try
            {
                // delay is in milliseconds. For example, a 3000 ms message replaced after 1000 ms
                // has its wait cancelled, and the newer message hides about 3000 ms after its own
                // call.
                await Task.Delay(delay, token);
                _message = null;
                await InvokeAsync(StateHasChanged);
            }
            catch (TaskCanceledException)
            {
            }
        }
    }
}
