/*
 * Renders one logged food as a row: a clickable info area with name, brand and serving amount, one
 * of three groups of nutrient values chosen by Position, and, unless read-only, a delete button.
 * Clicking the info area raises OnClickEdit. Clicking delete first asks the cascaded MainLayout to
 * trigger its macro-row delete event, then raises OnClickDelete. While it lives, each row
 * subscribes to the layout's OnMacroRowDelete event and answers it by passing its outer element to
 * JSAdapter.ScrollToLeft. MainLayout must therefore be cascaded before OnInitialized runs.
 */
using ValtaVan.Models.FoodApi;
using ValtaVan.Models.Logging;
using ValtaVan.UILibrary.Adapters;
using ValtaVan.UILibrary.Components.MainLayout;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ValtaVan.UILibrary.Extensions;

namespace ValtaVan.UILibrary.Components.UI
{
    public class MacroRowItem : ComponentBase, IDisposable
    {
        /// <summary>
        /// Scoped-CSS attribute added to every element, including those written as raw markup
        /// strings, so this component's isolated styles match them.
        /// </summary>
        private const string ScopeId = "b-da8njd8bsx";

        [Parameter]
        public string Title { get; set; }
        [Parameter]
        public string BrandName { get; set; } = string.Empty;
        [Parameter]
        public string ServingAmount { get; set; }
        [Parameter]
        public required IDictionary<ValtaVan.Models.FoodApi.NutrientType, double?> NutrientLookup { get; set; }
        [Parameter]
        public NutritionHeaderPositionType Position { get; set; }
        [Parameter]
        public EventCallback OnClickDelete { get; set; }
        [Parameter]
        public EventCallback OnClickEdit { get; set; }
        [Parameter]
        public bool IsReadOnly { get; set; }
        [Parameter]
        public string BackgroundColor { get; set; } = string.Empty;
        [Parameter]
        public bool NoBorder { get; set; } = false;
        [Inject]
        private IJSRuntime _jsRuntime { get; set; }
        [CascadingParameter]
        public MainLayoutWeb MainLayout { get; set; }
        /// <summary>
        /// Captured from the outer row div during rendering, so it refers to a live element only
        /// after the first render; the delete-event handler scrolls this element.
        /// </summary>
        private ElementReference _scrollContainer;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "macro-row " + BackgroundColor);
            builder.AddAttribute(2, "style", NoBorder ? "border-bottom: none;" : "");
            builder.AddAttribute(3, ScopeId);
            builder.AddElementReferenceCapture(4, value => _scrollContainer = value);

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "macro-row__info");
            // The edit callback is attached whether or not IsReadOnly is set; only the delete
            // button depends on that flag.
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClickEdit.InvokeAsync()));
            builder.AddAttribute(8, ScopeId);

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "macro-row__title");
            // In read-only mode no delete button is rendered, so the title takes the full width.
            builder.AddAttribute(11, "style", IsReadOnly ? "width: 100%;" : "");
            builder.AddAttribute(12, ScopeId);

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "macro-row__name");
            builder.AddAttribute(15, ScopeId);
            builder.AddContent(16, Title);
            // The text reads Title, an optional comma, a space and BrandName: "Oats" with "Store"
            // gives "Oats, Store", and with a blank brand it gives "Oats " with a trailing space.
            builder.AddContent(17, !string.IsNullOrWhiteSpace(BrandName) ? "," : "");
            builder.AddContent(18, " ");
            builder.AddContent(19, BrandName);
            builder.CloseElement();

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "macro-row__amount");
            builder.AddAttribute(23, ScopeId);
            builder.AddContent(24, ServingAmount);
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "macro-row__macros");
            builder.AddAttribute(28, ScopeId);
            // Each branch uses its own sequence numbers, so Blazor's diff treats a change of
            // Position as different content rather than patching one group into another. Left
            // shows calories plus fat, carbs and protein. Middle shows sodium, cholesterol, added
            // sugars and fiber. Any other value shows calcium, vitamin D, potassium and iron.
            if (Position == NutritionHeaderPositionType.Left)
            {
                builder.OpenElement(29, "div");
                builder.AddAttribute(30, ScopeId);
                builder.AddContent(31, GetValueDisplayText(NutrientType.Calories));
                builder.AddContent(32, " cal");
                builder.CloseElement();
                AddMacroValue(builder, 34, "F", "fat", NutrientType.Fat);
                AddMacroValue(builder, 39, "C", "carbs", NutrientType.Carbohydrates);
                AddMacroValue(builder, 44, "P", "protein", NutrientType.Protein);
            }
            else if (Position == NutritionHeaderPositionType.Middle)
            {
                AddMacroValue(builder, 48, "Na", "sodium", NutrientType.Sodium);
                AddMacroValue(builder, 53, "Chl", "cholesterol", NutrientType.Cholesterol);
                AddMacroValue(builder, 58, "AS", "sugars", NutrientType.AddedSugars);
                AddMacroValue(builder, 63, "Fi", "fiber", NutrientType.Fiber);
            }
            else
            {
                AddMacroValue(builder, 67, "Ca", "calcium", NutrientType.Calcium);
                AddMacroValue(builder, 72, "ViD", "vitamind", NutrientType.VitaminD);
                AddMacroValue(builder, 77, "K", "potassium", NutrientType.Potassium);
                AddMacroValue(builder, 82, "Fe", "iron", NutrientType.Iron);
            }
            builder.CloseElement();

            builder.CloseElement();

            if (!IsReadOnly)
            {
                builder.OpenElement(86, "div");
                builder.AddAttribute(87, "class", "delete-button__container");
                builder.AddAttribute(88, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteAsync));
                builder.AddAttribute(89, ScopeId);
                builder.AddMarkupContent(90, "<span class=\"fas fa-trash fa-lg\" style=\"margin-right: 5px;\" " + ScopeId + "></span>Delete\r\n        ");
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        private void AddMacroValue(RenderTreeBuilder builder, int sequence, string label, string color, NutrientType nutrientType)
        {
            // A region gives the nested elements their own sequence space, so the fixed numbers 0
            // to 3 below don't clash across calls made with different sequence arguments.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, ScopeId);
            // color names a CSS custom property, so "fat" becomes var(--fat); label and color are
            // pasted into raw markup, so only the constant strings passed above should reach here.
            builder.AddMarkupContent(2, $"<span class=\"macro-row__macros-label\" style=\"color: var(--{color})\" {ScopeId}>{label}:</span>");
            builder.AddContent(3, GetValueDisplayText(nutrientType));
            builder.CloseElement();
            builder.CloseRegion();
        }

        protected override void OnInitialized()
        {
            // Pairs with the unsubscribe in Dispose; without it the layout would keep calling
            // handlers on rows that have been disposed.
            MainLayout.OnMacroRowDelete += OnDeleteMacroRow;
        }

        public void Dispose()
        {
            MainLayout.OnMacroRowDelete -= OnDeleteMacroRow;
        }

        /// <summary>
        /// Runs on every subscribed row when the layout raises the delete event, sending that row's
        /// captured element through JS interop.
        /// </summary>
        private async void OnDeleteMacroRow(object sender, EventArgs args)
        {
            await JSAdapter.ScrollToLeft(_jsRuntime, _scrollContainer);
        }

        private string GetValueDisplayText(ValtaVan.Models.FoodApi.NutrientType nutrientType)
        {
            // GetValueOrDefault turns a null nutrient value into 0, so missing data shows as "0"
            // rather than blank; interpolation formats the number with the current culture.
            return $"{NutrientLookup.GetValue(nutrientType).GetValueOrDefault()}";
        }

        private async Task DeleteAsync()
        {
            // The layout event fires before the parent's delete callback, so rows reset their
            // scroll before the list changes.
            MainLayout.TriggerMacroRowDeleteEvent();
            await OnClickDelete.InvokeAsync();
        }
    }
}
