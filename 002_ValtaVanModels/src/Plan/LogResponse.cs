/*
 * Returns logs shaped as plan detail items, together with a DateFilter date value.
 */
namespace ValtaVan.Models.Plan;

public class LogResponse
{
    public IReadOnlyList<PlanDetailItem>? Logs { get; set; }
    public DateTime DateFilter { get; set; }
}
