/*
 * Light plan summary holding the id, name, publish date, favorite flag and a nullable-valued
 * nutrient map; PlanHashItem.ToOverviewItem fills it with five keys.
 */
using ValtaVan.Models.FoodApi;

namespace ValtaVan.Models.Plan;

public class PlanOverviewItem
{
    public string? Id { get; set; }
    public string? Name { get; set; }
    public DateTime PublishDate { get; set; }
    public IDictionary<NutrientType, double?>? NutrientLookUp { get; set; }
    public bool IsFavorited { get; set; }
}
