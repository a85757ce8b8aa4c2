/*
 * Builds a nutrition panel for one food or recipe item as a hand-written Blazor render tree. It
 * shows an optional photo and brand header, then a serving amount as static text or a decimal
 * input with a unit dropdown. Below come daily goal progress, a macro summary, nutrient and
 * micronutrient rows, and an ingredient statement. Every number comes from Item.NutrientLookUp,
 * with a missing value read as zero, and the macro percentages are worked out in computed
 * properties. OnInitializedAsync subscribes to goal and timestamp events, loads goals for
 * GoalsUsername and prepares the serving and photo values; OnAfterRender then seeds the decimal
 * input once it exists, and serving changes reach the parent through OnSelected.
 */
using Blazored.LocalStorage;
using ValtaVan.Models;
using ValtaVan.Models.Food;
using ValtaVan.Models.FoodApi;
using ValtaVan.Models.Logging;
using ValtaVan.Models.Recipe;
using ValtaVan.UILibrary.Authentication;
using ValtaVan.UILibrary.Components.UI.Dropdown;
using ValtaVan.UILibrary.Components.UI.Footer;
using ValtaVan.UILibrary.Extensions;
using ValtaVan.UILibrary.Models;
using ValtaVan.UILibrary.Services.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Linq;
using System.Security.Claims;
using ValtaVan.Models.Extensions;
using System.Threading.Tasks;

namespace ValtaVan.UILibrary.Components.UI;

public class NutritionLabel : ComponentBase, IDisposable
{
    /// <summary>
    /// Total carbohydrates minus dietary fiber, each zero when absent, rounded to one decimal; for
    /// example 20 g carbs and 5 g fiber give 15.0.
    /// </summary>
    private double NetCarbs => Math.Round((Item.NutrientLookUp.GetValue(NutrientType.Carbohydrates) ?? 0) - (Item.NutrientLookUp.GetValue(NutrientType.DietaryFiber) ?? 0), 1);

    /// <summary>
    /// Energy estimate from net carbs and protein at 4 cal per gram and fat at 9 cal per gram,
    /// rounded to a whole number; 15 g net carbs, 10 g protein and 5 g fat give 60 + 40 + 45 = 145.
    /// </summary>
    private double CalculatedCalories => Math.Round((NetCarbs * 4) + (Item.NutrientLookUp.GetValue(NutrientType.Protein) ?? 0) * 4 + (Item.NutrientLookUp.GetValue(NutrientType.TotalLipid) ?? 0) * 9, 0);
    /// <summary>
    /// Same weighting but with total carbs instead of net carbs, so fiber counts here. This is the
    /// denominator for the three macro percentages, and a zero result makes each percentage zero
    /// instead of dividing by zero.
    /// </summary>
    private double CalculatedCaloriesForMacroPercent => Math.Round((Item.NutrientLookUp.GetValue(NutrientType.Carbohydrates) ?? 0) * 4 +
                                    ((Item.NutrientLookUp.GetValue(NutrientType.Protein) ?? 0) * 4) +
                                    (Item.NutrientLookUp.GetValue(NutrientType.TotalLipid) ?? 0) * 9, 0);
    /// <summary>
    /// Each share is rounded to a whole percent on its own, and Math.Round's default rounds
    /// midpoints to the even number, so the three shares need not add up to exactly 100.
    /// </summary>
    private double ProteinPercent => CalculatedCaloriesForMacroPercent == 0 ? 0 : Math.Round(((Item.NutrientLookUp.GetValue(NutrientType.Protein) ?? 0) * 4) / CalculatedCaloriesForMacroPercent * 100, 0);
    private double CarbsPercent => CalculatedCaloriesForMacroPercent == 0 ? 0 : Math.Round(((Item.NutrientLookUp.GetValue(NutrientType.Carbohydrates) ?? 0) * 4) / CalculatedCaloriesForMacroPercent * 100, 0);
    private double FatPercent => CalculatedCaloriesForMacroPercent == 0 ? 0 : Math.Round(((Item.NutrientLookUp.GetValue(NutrientType.TotalLipid) ?? 0) * 9) / CalculatedCaloriesForMacroPercent * 100, 0);
    /// <summary>
    /// How far the rounded shares drift from 100, positive when they overshoot; with 10 g each of
    /// protein, carbs and fat the total is 170 cal, the shares round to 24, 24 and 53, and this
    /// value is 1.
    /// </summary>
    private double PercentageTotal => (ProteinPercent + CarbsPercent + FatPercent) - 100;
    /// <summary>
    /// Only the strictly largest share absorbs the drift, so in the example fat shows 52 and the
    /// displayed shares add up to 100; when two shares tie for largest, none is adjusted. The carb
    /// and fat display properties follow the same rule.
    /// </summary>
    private double ProteinPercentDisplay
    {
        get
        {
            return ProteinPercent > CarbsPercent && ProteinPercent > FatPercent ? ProteinPercent - PercentageTotal : ProteinPercent;
        }
    }
    private double CarbsPercentDisplay
    {
        get
        {
            return CarbsPercent > ProteinPercent && CarbsPercent > FatPercent ? CarbsPercent - PercentageTotal : CarbsPercent;
        }
    }
    private double FatPercentDisplay
    {
        get
        {
            return FatPercent > CarbsPercent && FatPercent > ProteinPercent ? FatPercent - PercentageTotal : FatPercent;
        }
    }

    /// <summary>
    /// Awaited once in OnInitializedAsync to build _authInfo from the user's claims.
    /// </summary>
    [CascadingParameter] private Task<AuthenticationState> AuthenticationState { get; set; }

    /// <summary>
    /// Raised with the serving amount whenever the decimal input changes or a unit is picked from
    /// the dropdown.
    /// </summary>
    [Parameter] public EventCallback<double> OnSelected { get; set; }
    [Parameter] public bool IsReadOnly { get; set; }
    /// <summary>
    /// When set, goals for this user are loaded at initialization and the plain macro summary is
    /// not rendered; when null, no goals are fetched at load.
    /// </summary>
    [Parameter] public string GoalsUsername { get; set; }
    [Parameter] public bool ShowItemDetails { get; set; }
    /// <summary>
    /// Food and Recipe drive the header, serving unit and photo. When ShowItemDetails is true, the
    /// serving size is read from Recipe if it is set and from Food otherwise, so one of them must
    /// be present. Item supplies the name and every nutrient value.
    /// </summary>
    [Parameter] public FoodViewItem Food { get; set; }
    [Parameter] public RecipeServingsAmountViewItem Recipe { get; set; }
    [Parameter] public IMacroItem Item { get; set; }
    [Parameter] public bool RemoveNutrientBackgroundColor { get; set; }
    [Inject] private ILogGoalService _logGoalService { get; set; }
    [Inject] private IPageStackService _pageStackService { get; set; }
    [Inject] private IEventAggregator _eventAggregator { get; set; }

    /// <summary>
    /// Signed-in user built from the authentication state; its Username is compared with
    /// GoalsUsername on each goal fetch.
    /// </summary>
    private ValtaVanUser _authInfo;
    /// <summary>
    /// Null until goals are fetched or pushed by a NewGoalsEvent; the goals preview renders only
    /// while it is set.
    /// </summary>
    private LogGoals _logGoals;
    /// <summary>
    /// Serving size as text, set once at initialization from Recipe.Servings or Food.UnitAmount.
    /// </summary>
    private string _readonlyServingAmount;
    /// <summary>
    /// Set by the image's onerror callback so that later renders leave out the photo.
    /// </summary>
    private bool _imageFailedToLoad;
    private string _photoUrl;
    private bool _expandGoals = false;
    /// <summary>
    /// Filled by the reference capture in RenderServingInput, so it stays null until the first
    /// render that includes the input has finished.
    /// </summary>
    private DecimalInput _decimalInput;

    /// <summary>
    /// Added as an attribute on every element built here, and the same text is also written
    /// literally inside the raw markup strings below, so the two have to stay equal.
    /// </summary>
    private const string CssScope = "b-hkwgbyypni";

    /// <summary>
    /// Sequence numbers sit in separate ranges per section (header from 0, serving from 20, goals
    /// from 70, summary from 300, nutrients from 400, micronutrients from 600, ingredients from
    /// 700). This keeps the diff stable when a conditional section appears or disappears.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Recipe != null || Food != null)
        {
            RenderPhotoBrand(builder);
        }

        if (ShowItemDetails)
        {
            if (IsReadOnly)
            {
                RenderReadonlyServing(builder);
            }
            else
            {
                RenderServingInput(builder);
            }
        }

        // The goals preview and the plain summary are decided separately. Goals show whenever
        // _logGoals is set, which includes a NewGoalsEvent arriving while GoalsUsername is null,
        // so both can appear at once.
        if (_logGoals is not null)
        {
            RenderGoalsPreview(builder);
        }

        if (GoalsUsername is null)
        {
            builder.OpenElement(300, "div");
            // Picks the summary's styling: calorie-breakdown when RemoveNutrientBackgroundColor is
            // true, goals-preview otherwise.
            builder.AddAttribute(301, "class", RemoveNutrientBackgroundColor ? "calorie-breakdown" : "goals-preview");
            builder.AddAttribute(302, CssScope);
            builder.OpenComponent<NutrientTotal>(303);
            builder.AddAttribute(304, "Calories", Item.NutrientLookUp.GetValue(NutrientType.Calories) ?? 0);
            builder.AddAttribute(305, "Protein", Item.NutrientLookUp.GetValue(NutrientType.Protein) ?? 0);
            builder.AddAttribute(306, "Carbs", Item.NutrientLookUp.GetValue(NutrientType.Carbohydrates) ?? 0);
            builder.AddAttribute(307, "Fat", Item.NutrientLookUp.GetValue(NutrientType.TotalLipid) ?? 0);
            builder.CloseComponent();
            builder.CloseElement();
        }

        RenderNutrients(builder);
        RenderMicronutrients(builder);

        // The null-conditional access covers recipe-only items, and a blank or whitespace
        // statement skips the section.
        if (!string.IsNullOrWhiteSpace(Food?.IngredientStatement))
        {
            builder.OpenElement(700, "div");
            builder.AddAttribute(701, "class", "nutrients");
            builder.AddAttribute(702, CssScope);
            builder.AddMarkupContent(703, "<div class=\"title-font titles\" b-hkwgbyypni>Ingredients</div>");
            builder.OpenElement(704, "div");
            builder.AddAttribute(705, "class", "detail__grouping");
            builder.AddAttribute(706, CssScope);
            builder.OpenElement(707, "div");
            builder.AddAttribute(708, "style", "color: var(--primary-text); font-size: var(--md-text); padding-bottom: 5px;");
            builder.AddAttribute(709, CssScope);
            builder.AddContent(710, Food.IngredientStatement);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Header holding an optional photo, the item name and, for foods with a brand, the brand name.
    /// </summary>
    private void RenderPhotoBrand(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "photo-brand");
        builder.AddAttribute(2, CssScope);

        // A blank URL or an earlier load error leaves out the whole image block. The onerror
        // callback is created with this component as receiver, so after it sets the flag the
        // component re-renders without the image.
        if (!string.IsNullOrWhiteSpace(_photoUrl) && !_imageFailedToLoad)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "photo-brand__image");
            builder.AddAttribute(5, CssScope);
            builder.OpenElement(6, "img");
            builder.AddAttribute(7, "src", _photoUrl);
            builder.AddAttribute(8, "onerror", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.ErrorEventArgs>(this, () => _imageFailedToLoad = true));
            builder.AddAttribute(9, CssScope);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "photo-brand__title title-font");
        builder.AddAttribute(12, CssScope);
        builder.AddContent(13, Item.Name);
        builder.CloseElement();

        if (Food?.BrandName != null)
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "photo-brand__brand");
            builder.AddAttribute(16, CssScope);
            builder.AddContent(17, Food?.BrandName);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderReadonlyServing(RenderTreeBuilder builder)
    {
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "serving-container-readonly");
        builder.AddAttribute(22, CssScope);
        builder.AddContent(23, _readonlyServingAmount);
        builder.AddContent(24, " ");
        // Falls back to "serving(s)" only when the food has neither measures nor a unit name,
        // which also covers a null Food; otherwise Food.UnitName is shown.
        builder.AddContent(25, Food?.FoodMeasures == null && string.IsNullOrWhiteSpace(Food?.UnitName) ? "serving(s)" : Food.UnitName);
        builder.CloseElement();
    }

    /// <summary>
    /// Editable serving row: a DecimalInput whose changes go to ServingsChanged, plus a unit area.
    /// The input's starting value is set later, in OnAfterRender.
    /// </summary>
    private void RenderServingInput(RenderTreeBuilder builder)
    {
        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "serving-container");
        builder.AddAttribute(32, CssScope);

        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "serving-container__amount");
        builder.AddAttribute(35, CssScope);
        builder.OpenComponent<DecimalInput>(36);
        builder.AddAttribute(37, "NoBorder", true);
        builder.AddAttribute(38, "InputValueChanged", EventCallback.Factory.Create<double>(this, ServingsChanged));
        builder.AddAttribute(39, "IsReadOnly", IsReadOnly);
        builder.AddAttribute(40, "RoundCorners", true);
        builder.AddAttribute(41, "DontUseContainer", true);
        // Capturing the reference is what lets OnAfterRender and SetInputAsync call SetInput on
        // this input.
        builder.AddComponentReferenceCapture(42, value => _decimalInput = (DecimalInput)value);
        builder.CloseComponent();
        builder.CloseElement();

        // A unit area is built when the food has measures or a unit name; with neither, a fixed
        // serving(s) label is written as markup instead.
        if (Food?.FoodMeasures != null || !string.IsNullOrWhiteSpace(Food?.UnitName))
        {
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "serving-container__measure");
            builder.AddAttribute(45, CssScope);

            // The dropdown needs a list of measures, so a food with only a unit name shows that
            // name as disabled text.
            if (Food?.FoodMeasures != null && !IsReadOnly)
            {
                builder.OpenComponent<DropdownMenu>(46);
                builder.AddAttribute(47, "ButtonContent", (RenderFragment)(buttonBuilder =>
                {
                    buttonBuilder.OpenElement(48, "button");
                    buttonBuilder.AddAttribute(49, "class", "dropdown__button");
                    buttonBuilder.AddAttribute(50, CssScope);
                    buttonBuilder.AddContent(51, Food.UnitName ?? "");
                    buttonBuilder.AddMarkupContent(52, " <span class=\"fas fa-caret-down\" b-hkwgbyypni></span>");
                    buttonBuilder.CloseElement();
                }));
                builder.AddAttribute(53, "MenuItemsContent", (RenderFragment)(menuBuilder =>
                {
                    // Measures are grouped by unit name and only the first of each group is kept.
                    // For example, two "cup" entries with different amounts produce one "cup" item
                    // carrying the first entry's values.
                    var measures = Food.FoodMeasures?.GroupBy(m => m.UnitName).Select(g => g.First());
                    foreach (var measure in measures)
                    {
                        menuBuilder.OpenComponent<DropdownMenuItem>(54);
                        menuBuilder.AddAttribute(55, "Style", "background-color: var(--main-text);");
                        // The foreach variable is fresh on each iteration, so each item's lambda
                        // passes its own measure to DropdownChanged.
                        menuBuilder.AddAttribute(56, "OnClick", EventCallback.Factory.Create(this, () => DropdownChanged(measure)));
                        menuBuilder.AddAttribute(57, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddContent(58, measure.UnitName)));
                        menuBuilder.CloseComponent();
                    }
                }));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(59, "div");
                builder.AddAttribute(60, "class", "serving-container__measure-disabled");
                builder.AddAttribute(61, CssScope);
                builder.AddContent(62, Food.UnitName);
                builder.CloseElement();
            }

            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(63, "<div class=\"serving-container__measure\" b-hkwgbyypni><div class=\"serving-container__measure-disabled\" b-hkwgbyypni>serving(s)</div></div>");
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Goal progress card with four totals that are always visible and a pen icon that opens goal
    /// editing. A toggle switches between a Show All link and twelve detailed goal rows.
    /// </summary>
    private void RenderGoalsPreview(RenderTreeBuilder builder)
    {
        builder.OpenElement(70, "div");
        builder.AddAttribute(71, "class", "goals-preview");
        // Without the item details above it, the card drops its top margin.
        builder.AddAttribute(72, "style", ShowItemDetails ? "" : "margin-top: 0;");
        builder.AddAttribute(73, CssScope);

        builder.OpenElement(74, "div");
        builder.AddAttribute(75, "class", "goals-preview__title-container");
        builder.AddAttribute(76, CssScope);
        builder.AddMarkupContent(77, "<div class=\"goals-preview__title title-font\" b-hkwgbyypni>Daily Goal Progress</div>");
        builder.OpenElement(78, "div");
        builder.AddAttribute(79, "class", "goals-preview__title-icon");
        builder.AddAttribute(80, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenEditGoals));
        builder.AddAttribute(81, CssScope);
        builder.AddMarkupContent(82, "<span class=\"fas fa-pen fa-lg\" b-hkwgbyypni></span>");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(83, "div");
        builder.AddAttribute(84, "class", "goals-preview__display");
        builder.AddAttribute(85, CssScope);
        RenderNutrientTotalSection(builder, 90, "calories", "Calories", NutrientType.Calories);
        RenderNutrientTotalSection(builder, 100, "fat", "Fat", NutrientType.TotalLipid);
        RenderNutrientTotalSection(builder, 110, "carbs", "Carbs", NutrientType.Carbohydrates);
        RenderNutrientTotalSection(builder, 120, "protein", "Protein", NutrientType.Protein);
        builder.CloseElement();

        if (!_expandGoals)
        {
            builder.OpenElement(130, "div");
            builder.AddAttribute(131, "class", "goals-preview__expand");
            // Setting the flag inside an EventCallback re-renders the component, which swaps this
            // link for the expanded list.
            builder.AddAttribute(132, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _expandGoals = true));
            builder.AddAttribute(133, CssScope);
            builder.AddMarkupContent(134, "Show All<span class=\"fas fa-chevron-down\" style=\"margin-left: 5px;\" b-hkwgbyypni></span>");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(140, "div");
            builder.AddAttribute(141, "class", "goals-preview__expanded-container");
            builder.AddAttribute(142, CssScope);
            RenderNutrientGoal(builder, 150, "main-text", NutrientType.Calories, "Calories");
            RenderNutrientGoal(builder, 160, "fat", NutrientType.TotalLipid, "Fat");
            RenderNutrientGoal(builder, 170, "carbs", NutrientType.Carbohydrates, "Carbs");
            RenderNutrientGoal(builder, 180, "protein", NutrientType.Protein, "Protein");
            RenderNutrientGoal(builder, 190, "sodium", NutrientType.Sodium, "Sodium");
            RenderNutrientGoal(builder, 200, "cholesterol", NutrientType.Cholesterol, "Cholesterol");
            RenderNutrientGoal(builder, 210, "sugars", NutrientType.Sugars, "Added Sugars");
            RenderNutrientGoal(builder, 220, "fiber", NutrientType.DietaryFiber, "Fiber");
            RenderNutrientGoal(builder, 230, "calcium", NutrientType.Calcium, "Calcium");
            RenderNutrientGoal(builder, 240, "vitamind", NutrientType.VitaminD, "Vitamin D");
            RenderNutrientGoal(builder, 250, "potassium", NutrientType.Potassium, "Potassium");
            RenderNutrientGoal(builder, 260, "iron", NutrientType.Iron, "Iron");
            builder.OpenElement(270, "div");
            builder.AddAttribute(271, "class", "goals-preview__expand");
            builder.AddAttribute(272, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _expandGoals = false));
            builder.AddAttribute(273, CssScope);
            builder.AddMarkupContent(274, "Collapse All<span class=\"fas fa-chevron-up\" style=\"margin-left: 5px;\" b-hkwgbyypni></span>");
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Each call uses sequence numbers from sequence to sequence + 5, so callers space their bases
    /// by 10. Goal is read from _logGoals.LookUp, so this runs only while goals are loaded.
    /// </summary>
    private void RenderNutrientTotalSection(RenderTreeBuilder builder, int sequence, string color, string label, NutrientType nutrientType)
    {
        builder.OpenComponent<NutrientTotalSection>(sequence);
        builder.AddAttribute(sequence + 1, "Color", color);
        builder.AddAttribute(sequence + 2, "Label", label);
        builder.AddAttribute(sequence + 3, "NutrientType", nutrientType);
        builder.AddAttribute(sequence + 4, "Goal", _logGoals.LookUp[nutrientType]);
        builder.AddAttribute(sequence + 5, "NutrientLookup", Item.NutrientLookUp);
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses the same sequence spacing; passes the whole goals object and the item's lookup to
    /// NutrientGoal.
    /// </summary>
    private void RenderNutrientGoal(RenderTreeBuilder builder, int sequence, string color, NutrientType nutrientType, string title)
    {
        builder.OpenComponent<NutrientGoal>(sequence);
        builder.AddAttribute(sequence + 1, "Color", color);
        builder.AddAttribute(sequence + 2, "NutrientType", nutrientType);
        builder.AddAttribute(sequence + 3, "Title", title);
        builder.AddAttribute(sequence + 4, "LogGoals", _logGoals);
        builder.AddAttribute(sequence + 5, "NutrientLookup", Item.NutrientLookUp);
        builder.CloseComponent();
    }

    /// <summary>
    /// Rows come in a fixed order. The main macro rows get explicit labels and values, while lookup
    /// rows take their label, value and unit from the nutrient lookup.
    /// </summary>
    private void RenderNutrients(RenderTreeBuilder builder)
    {
        builder.OpenElement(400, "div");
        builder.AddAttribute(401, "class", "nutrients");
        builder.AddAttribute(402, CssScope);
        builder.AddMarkupContent(403, "<div class=\"title-font titles\" b-hkwgbyypni>Nutrients</div>");

        RenderNutrientRow(builder, 410, "Total Calories", Item.NutrientLookUp.GetValue(NutrientType.Calories) ?? 0, "cal", style: "color: var(--calories); font-weight: 500;");
        // The label spells out the formula behind CalculatedCalories: net carbs and protein at 4,
        // fat at 9.
        RenderNutrientRow(builder, 420, "((C - Fi) * 4) + (P * 4) + (F * 9)", CalculatedCalories, "cal", isIndented: true);
        RenderNutrientRow(builder, 430, "Fat Calorie %", FatPercentDisplay, "%", isIndented: true);
        RenderNutrientRow(builder, 440, "Carb Calorie %", CarbsPercentDisplay, "%", isIndented: true);
        RenderNutrientRow(builder, 450, "Protein Calorie %", ProteinPercentDisplay, "%", isIndented: true);

        RenderNutrientRow(builder, 460, "Total Fat", Item.NutrientLookUp.GetValue(NutrientType.TotalLipid) ?? 0, "g", style: "color: var(--fat); font-weight: 500;");
        RenderLookupRow(builder, 470, NutrientType.TransFat, isIndented: true);
        RenderLookupRow(builder, 480, NutrientType.MonounsaturatedFattyAcids, isIndented: true);
        RenderLookupRow(builder, 490, NutrientType.PolyunsaturatedFattyAcids, isIndented: true);
        RenderLookupRow(builder, 500, NutrientType.SaturatedFattyAcids, isIndented: true);

        RenderLookupRow(builder, 510, NutrientType.Cholesterol, style: "color: var(--cholesterol); font-weight: 500;");
        RenderLookupRow(builder, 520, NutrientType.Sodium, style: "color: var(--sodium); font-weight: 500;");

        RenderNutrientRow(builder, 530, "Total Carbs", Item.NutrientLookUp.GetValue(NutrientType.Carbohydrates) ?? 0, "g", style: "color: var(--carbs); font-weight: 500;");
        RenderNutrientRow(builder, 540, "Net Carbs", NetCarbs, "g", isIndented: true);
        RenderLookupRow(builder, 550, NutrientType.DietaryFiber, isIndented: true);
        RenderLookupRow(builder, 560, NutrientType.Fructose, isIndented: true);
        RenderLookupRow(builder, 570, NutrientType.Sugars, isIndented: true);

        RenderNutrientRow(builder, 580, "Protein", Item.NutrientLookUp.GetValue(NutrientType.Protein) ?? 0, "g", style: "color: var(--protein); font-weight: 500;", hideBorder: true);

        builder.CloseElement();
    }

    private void RenderMicronutrients(RenderTreeBuilder builder)
    {
        builder.OpenElement(600, "div");
        builder.AddAttribute(601, "class", "nutrients");
        builder.AddAttribute(602, CssScope);
        builder.AddMarkupContent(603, "<div class=\"title-font titles\" b-hkwgbyypni>Micronutrients</div>");
        RenderLookupRow(builder, 610, NutrientType.VitaminD, style: "color: var(--vitamind);");
        RenderLookupRow(builder, 620, NutrientType.Calcium, style: "color: var(--calcium);");
        RenderLookupRow(builder, 630, NutrientType.Iron, style: "color: var(--iron);");
        RenderLookupRow(builder, 640, NutrientType.Potassium, style: "color: var(--potassium);", hideBorder: true);
        builder.CloseElement();
    }

    /// <summary>
    /// Hands the lookup's display text, value and unit to RenderNutrientRow; a missing value
    /// renders as 0.
    /// </summary>
    private void RenderLookupRow(RenderTreeBuilder builder, int sequence, NutrientType nutrientType, string style = null, bool isIndented = false, bool hideBorder = false)
    {
        RenderNutrientRow(builder, sequence,
            Item.NutrientLookUp.GetDisplayText(nutrientType),
            Item.NutrientLookUp.GetValue(nutrientType) ?? 0,
            Item.NutrientLookUp.GetUnitOfMeasure(nutrientType),
            style, isIndented, hideBorder);
    }

    /// <summary>
    /// Optional attributes are added only when requested, so NutrientRow keeps its own defaults
    /// otherwise. Offsets 4 to 6 stay reserved, so the sequence numbers do not shift whether those
    /// attributes are present or not. The value is passed as a nullable double.
    /// </summary>
    private void RenderNutrientRow(RenderTreeBuilder builder, int sequence, string displayText, double value, string unitOfMeasure, string style = null, bool isIndented = false, bool hideBorder = false)
    {
        builder.OpenComponent<NutrientRow>(sequence);
        builder.AddAttribute(sequence + 1, "DisplayText", displayText);
        builder.AddAttribute(sequence + 2, "NutrientValue", (double?)value);
        builder.AddAttribute(sequence + 3, "UnitOfMeasure", unitOfMeasure);
        if (style != null)
        {
            builder.AddAttribute(sequence + 4, "Style", style);
        }
        if (isIndented)
        {
            builder.AddAttribute(sequence + 5, "IsIndented", true);
        }
        if (hideBorder)
        {
            builder.AddAttribute(sequence + 6, "HideBorder", true);
        }
        builder.CloseComponent();
    }

    protected override void OnAfterRender(bool firstRender)
    {
        // The condition matches the branch that rendered the DecimalInput, so _decimalInput has
        // been captured by now. SetInput cannot run any earlier because the reference only exists
        // after the first render, and StateHasChanged then re-renders with the seeded value.
        if (firstRender && !IsReadOnly && ShowItemDetails)
        {
            // Recipe servings take precedence; with no recipe, Food.UnitAmount is used.
            double servingSize = Recipe != null ? Recipe.Servings : Food.UnitAmount;
            _decimalInput.SetInput(servingSize);
            StateHasChanged();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // Both subscriptions are made before any await, and Dispose removes the same two handlers.
        _eventAggregator.Subscribe<NewGoalsEvent>(OnNewGoals);
        _eventAggregator.Subscribe<NewTimestampUpdateEvent>(OnTimestampUpdate);

        _authInfo = (await AuthenticationState).User.Claims.ToUser();

        if (GoalsUsername is not null)
        {
            // The second argument is true when GoalsUsername differs from the signed-in user's
            // name.
            _logGoals = await _logGoalService.GetLogGoals(GoalsUsername, _authInfo.Username != GoalsUsername);
        }

        if (ShowItemDetails)
        {
            double servingSize = Recipe != null ? Recipe.Servings : Food.UnitAmount;
            _readonlyServingAmount = servingSize.ToString();

            // A recipe gets an image URL built from its id, while a food uses its own PhotoUrl.
            _photoUrl = Recipe is null ? Food.PhotoUrl : Recipe.Recipe.Id.ToImageUrl();
        }
    }

    /// <summary>
    /// Unsubscribes the two handlers added in OnInitializedAsync.
    /// </summary>
    public void Dispose()
    {
        _eventAggregator.Unsubscribe<NewGoalsEvent>(OnNewGoals);
        _eventAggregator.Unsubscribe<NewTimestampUpdateEvent>(OnTimestampUpdate);
    }

    /// <summary>
    /// Replaces the goals with the ones carried by the event and re-renders, which also brings up
    /// the goals preview if none were loaded before.
    /// </summary>
    private void OnNewGoals(NewGoalsEvent args)
    {
        _logGoals = args.LogGoals;
        StateHasChanged();
    }

    /// <summary>
    /// Does nothing when GoalsUsername is null. Otherwise it calls DeleteLogGoalsCache before
    /// fetching the goals again, then re-renders with the result.
    /// </summary>
    private async Task OnTimestampUpdate(NewTimestampUpdateEvent args)
    {
        if (GoalsUsername is not null)
        {
            _logGoalService.DeleteLogGoalsCache();
            _logGoals = await _logGoalService.GetLogGoals(GoalsUsername, _authInfo.Username != GoalsUsername);
            StateHasChanged();
        }
    }

    /// <summary>
    /// Sets the input's value and re-renders through InvokeAsync. It needs _decimalInput to be
    /// captured, so it can only run after the serving input's first render.
    /// </summary>
    internal async Task SetInputAsync(double input)
    {
        _decimalInput.SetInput(input);
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Forwards the amount to the parent unchanged.
    /// </summary>
    private async Task ServingsChanged(double servings)
    {
        await OnSelected.InvokeAsync(servings);
    }

    /// <summary>
    /// Writes the chosen measure's unit name, multiplier and amount onto the Food parameter object,
    /// then shows the new amount in the input and reports it through OnSelected. For example,
    /// choosing a measure with Amount 2 sets the input to 2 and raises OnSelected with 2.
    /// </summary>
    private async Task DropdownChanged(FoodMeasure measure)
    {
        Food.UnitName = measure.UnitName;
        Food.Multiplier = measure.Multiplier;
        Food.UnitAmount = measure.Amount;

        await SetInputAsync(Food.UnitAmount);
        await ServingsChanged(Food.UnitAmount);
    }

    /// <summary>
    /// True when any fat subtype is above zero; a missing value counts as false because a null
    /// double never satisfies &gt; 0.
    /// </summary>
    private bool ContainsFatSubCategories()
    {
        return Item.NutrientLookUp.GetValue(NutrientType.TransFat) > 0 ||
            Item.NutrientLookUp.GetValue(NutrientType.MonounsaturatedFattyAcids) > 0 ||
            Item.NutrientLookUp.GetValue(NutrientType.PolyunsaturatedFattyAcids) > 0 ||
            Item.NutrientLookUp.GetValue(NutrientType.SaturatedFattyAcids) > 0;
    }

    /// <summary>
    /// Same check for sugars, fiber and fructose.
    /// </summary>
    private bool ContainsCarbSubCategories()
    {
        return Item.NutrientLookUp.GetValue(NutrientType.Sugars) > 0 ||
            Item.NutrientLookUp.GetValue(NutrientType.DietaryFiber) > 0 ||
            Item.NutrientLookUp.GetValue(NutrientType.Fructose) > 0;
    }

    /// <summary>
    /// Pushes the EditGoals page onto the page stack; wired to the pen icon in the goals preview.
    /// </summary>
    private void OpenEditGoals()
    {
        _pageStackService.PushPage<EditGoals>();
    }
}
