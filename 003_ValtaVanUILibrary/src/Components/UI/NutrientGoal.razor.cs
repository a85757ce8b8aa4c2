/*
 * Shows a nutrient's progress toward a goal: a title, a bar filled to the percentage in the given
 * CSS color, the value over the goal with units, and the percentage itself. The value comes from
 * ValueOverride or else NutrientLookup. The goal comes from GoalOverride or else LogGoals.LookUp,
 * so LogGoals is only read when GoalOverride is null. GetPercentText caps the shown figure at 100
 * and turns an undefined result into 0, and both the bar width and the label use it.
 */
using ValtaVan.Models.FoodApi;
using ValtaVan.Models.Logging;
using ValtaVan.UILibrary.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;

namespace ValtaVan.UILibrary.Components.UI
{
    public class NutrientGoal : ComponentBase
    {
        private const string ScopeId = "b-3v4mjzqa3h";

        [Parameter]
        public string Title { get; set; }
        [Parameter]
        public string Color { get; set; }
        [Parameter]
        public double? ValueOverride { get; set; }
        [Parameter]
        public double? GoalOverride { get; set; }
        [Parameter]
        public NutrientType NutrientType { get; set; }
        [Parameter]
        public required IDictionary<ValtaVan.Models.FoodApi.NutrientType, double?> NutrientLookup { get; set; }
        [Parameter]
        public LogGoals LogGoals { get; set; }
        /// <summary>
        /// A null nutrient value counts as 0.
        /// </summary>
        private double ValueForCalculation => ValueOverride ?? NutrientLookup.GetValue(NutrientType).GetValueOrDefault();
        private string ValueText => $"{ValueForCalculation} {NutrientLookup.GetUnitOfMeasure(NutrientType)}";
        private string GoalText => $"/{GoalOverride ?? LogGoals.LookUp[NutrientType]} {NutrientLookup.GetUnitOfMeasure(NutrientType)}";
        /// <summary>
        /// Math.Round without a mode rounds halves to even. For example, value 45 over goal 60
        /// gives 75, and value 150 over goal 100 gives 150 before capping. A goal of 0 yields
        /// Infinity, or NaN when the value is also 0.
        /// </summary>
        private double Percent => Math.Round(ValueForCalculation / (GoalOverride ?? LogGoals.LookUp[NutrientType]) * 100, 0);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "title");
            builder.AddAttribute(2, ScopeId);
            builder.AddContent(3, Title);
            builder.CloseElement();

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "goal-container");
            builder.AddAttribute(7, ScopeId);

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "container__line");
            builder.AddAttribute(10, ScopeId);
            // A zero value draws no fill element at all, leaving the bar empty.
            if (ValueForCalculation != 0)
            {
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "container__line-fill");
                // Color names a CSS custom property, so "protein" gives var(--protein); the width
                // is the capped percentage.
                builder.AddAttribute(13, "style", "width: " + GetPercentText() + "%; background-color: var(--" + Color + ");");
                builder.AddAttribute(14, ScopeId);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "container__line-items");
            builder.AddAttribute(18, ScopeId);

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "container__goal");
            builder.AddAttribute(21, ScopeId);
            builder.OpenElement(22, "span");
            builder.AddAttribute(23, "class", "container__value");
            builder.AddAttribute(24, "style", "color: var(--" + Color + ");");
            builder.AddAttribute(25, ScopeId);
            builder.AddContent(26, ValueText);
            builder.CloseElement();
            // GoalText shows the raw, uncapped goal with the same unit text as the value, so a row
            // may read 150 over 100 while the label shows 100%.
            builder.AddContent(27, GoalText);
            builder.CloseElement();

            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "container__percent");
            builder.AddAttribute(31, ScopeId);
            builder.AddContent(32, GetPercentText());
            builder.AddContent(33, "%");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        private string GetPercentText()
        {
            double percent = Percent;
            // Results over 100, or infinite ones from a zero goal with a nonzero value, show as
            // 100 so the fill never overflows its line. NaN from 0 over 0 shows as 0, and negative
            // results pass through unchanged.
            if (percent > 100 || double.IsInfinity(percent))
            {
                return "100";
            }
            return double.IsNaN(percent) ? "0" : percent.ToString();
        }
    }
}
