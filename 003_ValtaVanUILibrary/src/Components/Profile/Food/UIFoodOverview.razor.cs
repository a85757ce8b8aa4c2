/*
 * Parameters for a list view that shows a spinner while loading, otherwise lists items newest
 * first and raises edit or delete with the clicked item's id.
 */
using ValtaVan.UILibrary.Extensions;
using ValtaVan.UILibrary.Models;
using Microsoft.AspNetCore.Components;

namespace ValtaVan.UILibrary.Components.Profile.Food
{
    public partial class UIFoodOverview
    {
        #region Properties

        [Parameter]
        public EventCallback<string> OnClickDelete { get; set; }
        [Parameter]
        public EventCallback<string> OnClickEdit { get; set; }

        [Parameter]
        public bool IsLoading { get; set; }

        [Parameter]
        public IReadOnlyList<FoodViewItem> OverviewItems { get; set; } = Array.Empty<FoodViewItem>();

        #endregion
    }
}
