/*
 * Renders a page for editing daily nutrient goals. It loads the user's saved goals, shows one
 * DecimalInput row for each entry in _goalsToSet, and displays a total-calorie figure derived from
 * carbs, fiber, protein and fat. OnInitializedAsync loads the goals, and OnAfterRender then pushes
 * the loaded values into the captured input components once. Each input change goes through
 * SetNutrient into _nutrientLookUpRequest, which the calorie properties and label descriptions
 * read on the next render. Saving validates the values, stores them through ILogGoalService,
 * publishes a NewGoalsEvent and pops the page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ValtaVan.Models.FoodApi;
using ValtaVan.Models.Logging;
using ValtaVan.UILibrary.Authentication;
using ValtaVan.UILibrary.Extensions;
using ValtaVan.UILibrary.Models;
using ValtaVan.UILibrary.Models.Dictionaries;
using ValtaVan.UILibrary.Services.Interfaces;
using System.Collections.Generic;

namespace ValtaVan.UILibrary.Components.UI;

public class EditGoals : ComponentBase
{   
    /// <summary>
    /// Attribute name added with no value to every element, including inside the markup literals,
    /// so styles scoped to this component match.
    /// </summary>
    private const string CssScope = "b-f7d0e02t62";

    /// <summary>
    /// Filled by the reference captures in BuildRenderTree, keyed by nutrient, and read once in
    /// OnAfterRender to give each input its starting value.
    /// </summary>
    IDictionary<NutrientType, DecimalInput> _inputRefs { get; set; } = new Dictionary<NutrientType, DecimalInput>();

    /// <summary>
    /// Carbs minus fiber, rounded to one decimal: carbs 200 and fiber 30.5 give 169.5. The
    /// dictionary indexer throws if either key is missing, so this is only read after loading.
    /// </summary>
    private double NetCarbs
    {
        get
        {
            return Math.Round(_nutrientLookUpRequest[NutrientType.CARBS] - _nutrientLookUpRequest[NutrientType.FIBER], 1);
        }
    }

    /// <summary>
    /// Uses 4 cal/g for net carbs and protein and 9 for fat, rounded to a whole number: net carbs
    /// 170, protein 100 and fat 50 give 680 + 400 + 450 = 1530. It is recomputed on every read.
    /// </summary>
    private double CalculatedCalories
    {
        get
        {
            return Math.Round(NetCarbs * 4 + _nutrientLookUpRequest[NutrientType.PROTEIN] * 4 + _nutrientLookUpRequest[NutrientType.FAT] * 9, 0);
        }
    }

    [CascadingParameter] private Task<AuthenticationState> AuthenticationState { get; set; }
    [Inject] private ILogGoalService _logGoalService { get; set; }
    [Inject] private IPageStackService _pageStackService { get; set; }
    [Inject] private IEventAggregator _eventAggregator { get; set; }

    /// <summary>
    /// True until OnInitializedAsync has loaded the goals. While it is true, the body is replaced
    /// by the Loading component and no inputs or refs exist.
    /// </summary>
    private bool _isLoading = true;
    /// <summary>
    /// Makes OnAfterRender push the loaded values only once. Without it, the StateHasChanged call
    /// there would trigger another render and another push without end.
    /// </summary>
    private bool _inputsAreSet;
    /// <summary>
    /// This order is the order of the rows on screen. Every entry must exist in the loaded goals,
    /// because OnAfterRender indexes the dictionary with each captured row's key.
    /// </summary>
    private NutrientType[] _goalsToSet = new NutrientType[]
        {
            NutrientType.FAT,
            NutrientType.CARBS,
            NutrientType.PROTEIN,
            NutrientType.SUGAR,
            NutrientType.SODIUM,
            NutrientType.ADDED_SUGAR,
            NutrientType.FIBER,
            NutrientType.ADDED_SUGAR_PERCENT_DAILY_VALUE,
            NutrientType.CHOLESTEROL,
            NutrientType.POTASSIUM,
            NutrientType.CALCIUM,
        };
    private LogGoals _logGoals;
    /// <summary>
    /// Working copy that all edits write to. It starts empty and is replaced in OnInitializedAsync
    /// by a copy of the loaded lookup.
    /// </summary>
    private IDictionary<NutrientType, double> _nutrientLookUpRequest = new Dictionary<NutrientType, double>();
    private ValtaVanUser _authInfo;
    /// <summary>
    /// Set by any input change; switches the header from the back button to the cancel and save
    /// buttons.
    /// </summary>
    private bool _goalsAreChanged;
    private bool _goalsAreSaving;
    /// <summary>
    /// Set by the first failing check in SaveGoalsAsync and shown above the rows.
    /// </summary>
    private string _goalsErrorMessage;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "header");
        builder.AddAttribute(2, CssScope);
        if (_goalsAreChanged)
        {
            builder.AddMarkupContent(3, $"<div class=\"header__title\" {CssScope}>Save Changes</div>\n");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "header__changes");
            builder.AddAttribute(6, CssScope);

            builder.OpenElement(7, "button");
            builder.AddAttribute(8, "class", "header__cancel");
            builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Back));
            builder.AddAttribute(10, CssScope);
            builder.AddMarkupContent(11, $"<span class=\"fas fa-xmark fa-lg\" {CssScope}></span>");
            builder.CloseElement();

            if (_goalsAreSaving)
            {
                builder.AddMarkupContent(12, $"<div class=\"spinner-border header__spinner\" role=\"status\" {CssScope}></div>");
            }
            else
            {
                builder.OpenElement(13, "button");
                builder.AddAttribute(14, "class", "header__save");
                builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveGoalsAsync));
                builder.AddAttribute(16, CssScope);
                builder.AddMarkupContent(17, $"<span class=\"fas fa-check fa-lg\" {CssScope}></span>");
                builder.CloseElement();
            }

            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(18, "button");
            builder.AddAttribute(19, "class", "header__back-button");
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Back));
            builder.AddAttribute(21, CssScope);
            builder.AddMarkupContent(22, $"<span class=\"fas fa-angle-left fa-lg\" {CssScope}></span>");
            builder.CloseElement();
            builder.AddMarkupContent(23, "\n");
            builder.AddMarkupContent(24, $"<div class=\"header__title\" {CssScope}>Edit Goals</div>\n<div style=\"height: 30px; width: 43px;\" {CssScope}></div>");
        }
        builder.CloseElement();

        if (_isLoading)
        {
            builder.OpenComponent<Loading>(25);
            builder.CloseComponent();
            // Returning here keeps CalculatedCalories from reading the still-empty dictionary
            // before the goals load.
            return;
        }

        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "edit-goals-body");
        builder.AddAttribute(28, CssScope);

        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "calorie-container");
        builder.AddAttribute(31, CssScope);
        builder.AddMarkupContent(32,
            $"<div class=\"calorie-container__column\" {CssScope}><div class=\"calorie-container__title\" {CssScope}>Total Calories</div>\n" +
            $"<div class=\"calorie-container__description\" {CssScope}>((Carbs - Fiber) * 4) + (Protein * 4) + (Fat * 9)</div></div>\n");
        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "calorie-container__calories");
        builder.AddAttribute(35, CssScope);
        builder.AddContent(36, CalculatedCalories);
        builder.AddContent(37, " cal");
        builder.CloseElement();
        builder.CloseElement();

        if (_goalsErrorMessage != null)
        {
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "goals-error");
            builder.AddAttribute(40, CssScope);
            builder.AddContent(41, _goalsErrorMessage);
            builder.CloseElement();
        }

        foreach (NutrientType goal in _goalsToSet)
        {
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "edit-goals-body__row");
            builder.AddAttribute(44, CssScope);

            builder.OpenComponent<DecimalInput>(45);
            builder.AddAttribute(46, "Label", $"{NutrientDisplayText.GoalLookUp[goal]} ({NutrientUnitOfMeasure.LookUp[goal]})");
            string labelDescription = GetLabelDescription(goal);
            // Only fat, carbs and protein get a description; other rows get no LabelDescription
            // attribute at all.
            if (labelDescription != null)
            {
                builder.AddAttribute(47, "LabelDescription", labelDescription);
            }
            // Each iteration captures its own goal, so each row's callback writes only its own
            // nutrient.
            builder.AddAttribute(48, "InputValueChanged", EventCallback.Factory.Create<double>(this, (double val) => SetNutrient(val, goal)));
            // Assigned when the render is applied, before OnAfterRender runs, so _inputRefs is
            // filled by the time OnAfterRender reads it.
            builder.AddComponentReferenceCapture(49, value => _inputRefs[goal] = (DecimalInput)value);
            builder.CloseComponent();

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Picks the energy density: 9 cal/g for fat, 4 for carbs and protein, and no description for
    /// anything else.
    /// </summary>
    private string GetLabelDescription(NutrientType goal)
    {
        switch (goal)
        {
            case NutrientType.FAT:
                return GetCaloriePercentDescription(goal, 9);
            case NutrientType.CARBS:
            case NutrientType.PROTEIN:
                return GetCaloriePercentDescription(goal, 4);
            default:
                return null;
        }
    }

    /// <summary>
    /// Gives the share of CalculatedCalories from one nutrient, rounded to a whole percent, or 0
    /// when the total is 0 instead of the NaN or infinity from dividing by zero. For example, 50 g
    /// of fat out of 1530 cal gives 450 / 1530 * 100 = 29.4, shown as 29%. Carbs use total grams
    /// rather than NetCarbs, so with fiber present the three shares can exceed 100%.
    /// </summary>
    private string GetCaloriePercentDescription(NutrientType goal, double caloriesPerGram)
    {
        return $"{(CalculatedCalories == 0 ? 0 : Math.Round(_nutrientLookUpRequest[goal] * caloriesPerGram / CalculatedCalories * 100, 0))}% of Total Calories";
    }

    /// <summary>
    /// Component references exist only after a render, so the loaded values are written into the
    /// inputs here, on the first render after loading ends, and a re-render is then requested.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        if (!_isLoading && !_inputsAreSet)
        {
            _inputsAreSet = true;
            foreach (var keyValuePair in _inputRefs)
            {
                keyValuePair.Value.SetInput(_nutrientLookUpRequest[keyValuePair.Key]);
            }

            StateHasChanged();
        }
    }

    /// <summary>
    /// Builds the user from the cascaded authentication claims and loads their goals. It then
    /// copies the lookup with ToDictionary, so edits change only the copy until they are saved.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _authInfo = (await AuthenticationState).User.Claims.ToUser();
        _logGoals = await _logGoalService.GetLogGoals(_authInfo!.Username, false);
        _nutrientLookUpRequest = _logGoals.LookUp.ToDictionary(key => key.Key, value => value.Value);
        _isLoading = false;
    }

    /// <summary>
    /// Called by every row's InputValueChanged. It only records the value; the next render
    /// recalculates calories and percentages.
    /// </summary>
    private void SetNutrient(double val, NutrientType type)
    {
        _nutrientLookUpRequest[type] = val;
        _goalsAreChanged = true;
    }

    /// <summary>
    /// Used by both the back and cancel buttons, so cancelling leaves unsaved edits in
    /// _nutrientLookUpRequest unsaved.
    /// </summary>
    private void Back()
    {
        _pageStackService.PopPage();
    }

    /// <summary>
    /// The checks run in order; the first failure sets _goalsErrorMessage and returns without
    /// saving, and the message shows on the render after the click.
    /// </summary>
    private async Task SaveGoalsAsync()
    {
        if (_nutrientLookUpRequest[NutrientType.FIBER] > _nutrientLookUpRequest[NutrientType.CARBS])
        {
            _goalsErrorMessage = "Fiber cannot be greater than carbs.";
            return;
        }

        if (_nutrientLookUpRequest[NutrientType.ADDED_SUGAR] > _nutrientLookUpRequest[NutrientType.CARBS])
        {
            _goalsErrorMessage = "Add sugars cannot be greater than carbs.";
            return;
        }

        // Length counts the whole formatted string, including a decimal point or minus sign. So
        // 123456 and 12.345 (six characters each) are rejected, while 99999 passes.
        if (CalculatedCalories.ToString().Length > 5 || _nutrientLookUpRequest.Any(v => v.Value.ToString().Length > 5))
        {
            _goalsErrorMessage = "No values can be more than 5 digits";
            return;
        }

        // Calories is not an editable row, so the derived total is written into the lookup just
        // before saving.
        _nutrientLookUpRequest[NutrientType.CALORIES] = CalculatedCalories;
        // Makes the render that follows the first await show a spinner in place of the save
        // button.
        _goalsAreSaving = true;

        ValtaVanUser newAuthInfo = (await AuthenticationState).User.Claims.ToUser();
        LogGoals newGoalsToSet = new LogGoals { LookUp = _nutrientLookUpRequest };
        await _logGoalService.SetLogGoals(newAuthInfo.Username, newGoalsToSet);
        // Subscribers hear about the new goals only after the service call completes, and the page
        // is popped after that.
        await _eventAggregator.PublishAsync(new NewGoalsEvent { LogGoals = newGoalsToSet });
        Back();
    }
}
