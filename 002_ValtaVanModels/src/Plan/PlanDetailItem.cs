/*
 * Full view of a plan: id, name, publish date, meals, author, editor and favorite flag.
 * PlanHashItem.ToDetailItem produces it.
 */
using ValtaVan.Models.Food;
using ValtaVan.Models.Recipe;

namespace ValtaVan.Models.Plan;

public class PlanDetailItem
{
    public string? Id { get; set; }
    public string? Name { get; set; }
    public DateTime PublishDate { get; set; }
    public IReadOnlyList<MealDetailItem>? Meals { get; set; }
    public string? Author { get; set; }
    public string? EditedBy { get; set; }
    public bool IsFavorited { get; set; }
}
