/*
 * Sends a plan's meal list with a long timestamp; Id defaults to a new GUID string.
 */
using ValtaVan.Models.Plan;

namespace ValtaVan.Models.SavedPlan;

public class SavedPlanUpdate
{
    public string Id { get; init; } = Guid.NewGuid().ToString();
    public IReadOnlyList<MealDetailItem>? Meals { get; set; }
    public long Timestamp { get; set; }
}
