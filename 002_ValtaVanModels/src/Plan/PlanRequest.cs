/*
 * Sends a plan's name, publish date, meals and a long timestamp; Id defaults to a new GUID string.
 */
namespace ValtaVan.Models.Plan;

public class PlanRequest
{
    public string? Id { get; init; } = Guid.NewGuid().ToString();
    public string? Name { get; set; }
    public DateTime PublishDate { get; set; }
    public IReadOnlyList<MealDetailItem>? Meals { get; set; }
    public long Timestamp { get; set; }
}
