/*
 * View-side copy of a plan overview item, carrying its id, name, publish date, nutrient values and
 * favorite flag.
 */
using ValtaVan.Models.FoodApi;
using ValtaVan.Models.Plan;

namespace ValtaVan.UILibrary.Models;

public class PlanOverviewViewItem
{
    public PlanOverviewViewItem() { }
    public PlanOverviewViewItem(PlanOverviewItem item)
    {
        Id = item.Id;
        Name = item.Name;
        PublishDate = item.PublishDate;
        // The dictionary is assigned by reference, so the view item and the source item share one
        // nutrient lookup and see each other's edits.
        NutrientLookUp = item.NutrientLookUp;
        IsFavorited = item.IsFavorited;
    }
    public string Id { get; set; }
    public string Name { get; set; }
    /// <summary>
    /// When the plan was first published.
    /// </summary>
    public DateTime PublishDate { get; set; }
    public IDictionary<NutrientType, double?> NutrientLookUp { get; set; }
    public bool IsFavorited { get; set; }
}
