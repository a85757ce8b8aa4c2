/*
 * Loads the user's custom foods once, sorted newest first, and hands them to a list view that
 * raises edit and delete requests by food id. Create and edit both push an AddNewCustomFood page
 * onto the page stack with OnFoodSaved as its callback. That callback either updates the matching
 * item in memory or, when no listed item has the saved id, reloads the whole list from the
 * service. Deletion goes through the confirm modal, which calls DeleteIngredient with the id.
 */
using ValtaVan.UILibrary.Components.UI;
using ValtaVan.UILibrary.Models;
using ValtaVan.UILibrary.Services.Interfaces;
using Microsoft.AspNetCore.Components;

namespace ValtaVan.UILibrary.Components.Profile.Food
{
    public partial class IngredientsOverview : ComponentBase
    {
        #region Properties
        [Parameter]
        public EventCallback OnBack { get; set; }
        #endregion 


        #region Dependency Injection

        [Inject]
        IValtaVanService _valtavanService { get; set; }
        [Inject]
        IPageStackService _pageStackService { get; set; }
        #endregion

        #region Fields
        DeleteModal _confirmDeleteModal;
        /// <summary>
        /// Starts true so the list shows its spinner until the first fetch in OnInitializedAsync
        /// completes.
        /// </summary>
        protected bool _isLoading = true;
        protected List<FoodViewItem> _ingredients = new List<FoodViewItem>();
        #endregion

        #region Start/Stop
        override protected async Task OnInitializedAsync()
        {
            var ingredients = await _valtavanService.GetAllFoods();
            _ingredients = ingredients.OrderByDescending(f => f.Created).ToList();

            _isLoading = false;

            return;
        }
        #endregion



        /// <summary>
        /// The key must match the OnBack property name, because the pushed page receives its
        /// parameters by name.
        /// </summary>
        public static Dictionary<string, object> GetParameters(EventCallback onBack)
        {
            return new Dictionary<string, object>
            {
                    { "OnBack", onBack }
            };
        }

        #region Back
        /// <summary>
        /// The parent's callback, if one is set, is awaited before this page is popped.
        /// </summary>
        async Task BackAsync()
        {
            if (OnBack.HasDelegate)
                await OnBack.InvokeAsync();

            _pageStackService.PopPage();
        }
        #endregion

        #region Add

        protected void OpenAddModal()
        {
            FoodViewItem viewItem = new FoodViewItem();
            var parameters = AddNewCustomFood.GetParameters(FoodAddEventType.NewFood, viewItem, EventCallback.Factory.Create<FoodViewItem>(this, OnFoodSaved));

            _pageStackService.PushPage<AddNewCustomFood>(parameters);
        }
        #endregion 

        #region Edit
        protected void EditAddModal(string id)
        {
            // Passes a new FoodViewItem built from the listed one rather than the listed instance,
            // so OnFoodSaved can compare the result against the listed item. First throws if no
            // item has this id.
            FoodViewItem foodItem = new FoodViewItem(_ingredients.First(x => x.Id == id));

            var parameters = AddNewCustomFood.GetParameters(FoodAddEventType.EditFood, foodItem, EventCallback.Factory.Create<FoodViewItem>(this, OnFoodSaved));

            _pageStackService.PushPage<AddNewCustomFood>(parameters);
        }

        private async Task OnFoodSaved(FoodViewItem modifiedFood)
        {
            // Null when no listed item has the saved id, or when the list itself is null.
            var food     = _ingredients?.FirstOrDefault(x => x.Id == modifiedFood.Id);
            // If AreEqual reports a match, nothing is updated or reloaded.
            var unchanged = modifiedFood.AreEqual(food);

            if (unchanged)
                return;

            if (food is null)
            {
                // if we couldnt find the food and it was different than the one passed
                // then there was a new food added
                var foods = (await _valtavanService.GetAllFoods());
                _ingredients = foods.OrderByDescending(f => f.Created).ToList();
            }
            else
            {
                // Only these fields are written; Id and Created keep the listed item's values, so
                // the newest-first order is unchanged.
                food.Name               = modifiedFood.Name;
                food.BrandName          = modifiedFood.BrandName;
                food.UnitAmount         = modifiedFood.UnitAmount;
                food.UnitName           = modifiedFood.UnitName;
                food.IngredientStatement= modifiedFood.IngredientStatement;
                food.PhotoUrl           = modifiedFood.PhotoUrl;

                // ToDictionary builds a new dictionary, so the listed item does not share the
                // dictionary instance with modifiedFood.
                food.NutrientLookUpPerUnit = modifiedFood.NutrientLookUpPerUnit.ToDictionary(k => k.Key, v => v.Value);
            }
        }

        #endregion

        #region Delete
        protected Task OpenConfirmDeleteModalAsync(string id)
        {
            return _confirmDeleteModal.OpenAsync(id);
        }

        /// <summary>
        /// The service delete is awaited first, so if it throws, the food stays in the list. First
        /// throws if the id is no longer listed.
        /// </summary>
        protected async Task DeleteIngredient(string id)
        {
            await _valtavanService.DeleteIngredient(id);
            var food = _ingredients.First(i => i.Id == id);

            _ingredients.Remove(food);
        }
        #endregion
    }

}
