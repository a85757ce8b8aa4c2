/*
 * Code-behind for a form that adds or edits a custom food. OnInitialized seeds a nutrient
 * dictionary, and each input's callback writes into it through SetNutrient while marking the form
 * as changed. The input components captured by @ref are filled after the first render.
 * SubmitAddModal validates the fields, turns the totals into per-unit values and calls create or
 * update on the service. On success it notifies OnSaved and pops the page.
 */
using ValtaVan.Models.FoodApi;
using ValtaVan.UILibrary.Components.UI;
using ValtaVan.UILibrary.Extensions;
using ValtaVan.UILibrary.Models;
using ValtaVan.UILibrary.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ValtaVan.UILibrary.Components.Profile.Food;

public partial class AddNewCustomFood : ComponentBase
{
    [Parameter]
    public FoodAddEventType FoodAddEventType { get; set; }

    [Parameter]
    public FoodViewItem IngredientRequest { get; set; }
    [Parameter] public EventCallback<FoodViewItem> OnSaved { get; set; }
    [Inject] IPageStackService _pageStackService { get; set; }


    protected bool _loadingSave;
    protected bool _isChanged;
    protected string _addModalErrorMessage;
    protected bool _isExpanded;

    protected IDictionary<NutrientType, double?> _nutrientLookUpRequest = new Dictionary<NutrientType, double?>();
    private DecimalInput _amountDecimalInput;
    private IDictionary<NutrientType, DecimalInput> _inputRefs = new Dictionary<NutrientType, DecimalInput>();

    [Inject] IValtaVanService _valtavanService { get; set; }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            if(FoodAddEventType == FoodAddEventType.Add)
            {
                _amountDecimalInput.SetInput(null);
                foreach (var input in _inputRefs.Values)
                {
                    input.SetInput(null);
                }
            }
            else
            {
                _amountDecimalInput.SetInput(IngredientRequest.UnitAmount);

                foreach (var nutrientSet in _inputRefs)
                {
                    var comp = nutrientSet.Value;
                    var value = IngredientRequest.NutrientLookUp.GetValue(nutrientSet.Key);
                    // In edit mode, a nutrient the item lacks is shown as 0 rather than blank.
                    comp.SetInput(value ?? 0);
                }
            }

            // Requests a re-render now that the inputs hold their values.
            await InvokeAsync(StateHasChanged);
        }
    }
    protected override void OnInitialized()
    {
        if(FoodAddEventType == FoodAddEventType.Add)
        {
            // In add mode only the four main values start at 0; advanced nutrients get keys only
            // once the user enters them.
            _nutrientLookUpRequest[NutrientType.Calories] = 0;
            _nutrientLookUpRequest[NutrientType.Protein] = 0;
            _nutrientLookUpRequest[NutrientType.Carbs] = 0;
            _nutrientLookUpRequest[NutrientType.Fat] = 0;
        }
        else
        {
            // Copies the lookup into a new dictionary, so edits don't touch
            // IngredientRequest.NutrientLookUp.
            _nutrientLookUpRequest = IngredientRequest.NutrientLookUp.ToDictionary(k => k.Key, v => v.Value);
        }
    }

    /// <summary>
    /// The keys match the parameter property names. OnSaved is added only when given, so the
    /// callback otherwise keeps its default with no delegate.
    /// </summary>
    public static Dictionary<string, object> GetParameters(FoodAddEventType foodAddEventType, FoodViewItem ingredientRequest, EventCallback<FoodViewItem>? onSaved = null)
    {
        var parameters = new Dictionary<string, object>
        {
            { "FoodAddEventType", foodAddEventType },
            { "IngredientRequest", ingredientRequest },
        };

        if (onSaved.HasValue)
        {
            parameters.Add("OnSaved", onSaved);
        }

        return parameters;
    }

    private async Task SubmitAddModal()
    {
        _addModalErrorMessage = null; // Reset error message on every submit
        if (string.IsNullOrWhiteSpace(IngredientRequest?.Name))
        {
            _addModalErrorMessage = "Name cannot be white space.";
            return;
        }
        // Allows only ASCII letters and whitespace; a null or empty unit name passes.
        Regex reg = new Regex("[^A-Za-z\\s]");
        if (reg.IsMatch(IngredientRequest.UnitName ?? ""))
        {
            _addModalErrorMessage = "Unit name must only contain letters";
            return;
        }
        // Guards the division below; a negative amount is not rejected.
        if (IngredientRequest.UnitAmount == 0)
        {
            _addModalErrorMessage = "Unit amount cannot be 0.";
            return;
        }

        // Example: 200 calories with an amount of 2 gives 100 per unit; a null value stays null.
        IngredientRequest.NutrientLookUpPerUnit = _nutrientLookUpRequest.ToDictionary(k => k.Key, v => v.Value / IngredientRequest.UnitAmount);
        IngredientRequest.Created = DateTime.UtcNow;



        _loadingSave = true;
        if (FoodAddEventType == FoodAddEventType.Add)
        {
            _addModalErrorMessage = await _valtavanService.CreateFood(IngredientRequest);
        }
        else
        {
            _addModalErrorMessage = await _valtavanService.UpdateFood(IngredientRequest);
        }

        // On a returned error the message is shown and the spinner cleared, so the user can retry;
        // on success _loadingSave stays true until the page is popped.
        if (_addModalErrorMessage != null)
        {
            _loadingSave = false;
            return;
        }

        if (OnSaved.HasDelegate)
        {
            await OnSaved.InvokeAsync(IngredientRequest);
        }

        _pageStackService.PopPage();
    }

    private void CloseAddModal()
    {
        _pageStackService.PopPage();
    }

    private void SetNutrient(double val, NutrientType type)
    {
        _nutrientLookUpRequest[type] = val;

        _isChanged = true;
    }

    private void OnExpandAddModal()
    {
        _isExpanded = true;
    }
}
