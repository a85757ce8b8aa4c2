/*
 * Shows a food's nutrition label on a full-screen page with the main nav hidden. The label can
 * change the serving amount on the passed Food, and going back reports whether the serving differs
 * from when the page opened. OnInitialized records the unit amount, unit name and multiplier.
 * SubmitAsync then blocks a zero amount with an error message, or else pops the page and passes a
 * changed flag to OnSave.
 */
using ValtaVan.UILibrary.Components.MainLayout;
using ValtaVan.UILibrary.Models;
using ValtaVan.UILibrary.Services.Interfaces;
using Microsoft.AspNetCore.Components;

namespace ValtaVan.UILibrary.Components.Profile.Food
{
    public partial class PlanIngredientPopup : ComponentBase
    {
        #region Properties

        [CascadingParameter]
        public MainLayoutWeb MainLayout { get; set; }


        [Parameter]
        public EventCallback<bool> OnSave { get; set; }

        [Parameter]
        public FoodViewItem Food { get; set; }

        [Parameter]
        public bool IsReadOnly { get; set; }

        #endregion

        #region DI
        [Inject]
        IPageStackService _pageStackService { get; set; }

        #endregion

        #region Fields
        string _errorMessage = null;
        /// <summary>
        /// Values recorded at open, which SubmitAsync compares against.
        /// </summary>
        double _originalUnitAmount;
        string _originalUnitName;
        double? _originalMultiplier;
        #endregion
        #region Start/Stop

        override protected void OnInitialized()
        {
            // Needs a cascaded MainLayoutWeb; without one this line throws.
            MainLayout.ShowNav  = false;

            _originalUnitAmount = Food.UnitAmount;
            _originalUnitName   = Food.UnitName;
            _originalMultiplier = Food.Multiplier;
        }

        #endregion

        public static Dictionary<string, object> GetParameters(EventCallback<bool> onSave, FoodViewItem food, bool isReadOnly)
        {
            return new Dictionary<string, object>
            {
                    { "OnSave", onSave },
                    { "Food", food },
                    { "IsReadOnly", isReadOnly }
            };
        }

        #region Events
        private void SelectionHandler(double unitAmount)
        {
            // Writes directly to the caller's Food instance, so the caller sees the new amount
            // even without a save.
            Food.UnitAmount = unitAmount;
        }

        async Task SubmitAsync()
        {
            // Only an exact zero is rejected; the page stays open and shows the message.
            if (Food.UnitAmount == 0)
            {
                _errorMessage = "Unit amount has to be greater than 0";

                return;
            }

            _pageStackService.PopPage();

            // For example, changing the amount from 1 to 2 gives true, but changing it back to 1
            // with the same name and multiplier gives false. Multipliers that are both null count
            // as equal.
            var changed = Food.UnitAmount != _originalUnitAmount
                       || Food.UnitName   != _originalUnitName
                       || Food.Multiplier != _originalMultiplier;

            await OnSave.InvokeAsync(changed);
        }
        #endregion

    }
}
