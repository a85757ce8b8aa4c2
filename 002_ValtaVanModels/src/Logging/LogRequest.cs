/*
 * Carries one log's id, name, timestamp and meals; Id, Name and Meals have no defaults, so they
 * stay null unless set.
 */
using ValtaVan.Models.Plan;

namespace ValtaVan.Models.Logging;

public class LogRequest
{
    public string Id { get; set; }
    public long Timestamp { get; set; }
    public string Name { get; set; }
    public IReadOnlyList<MealDetailItem> Meals { get; set; }
}
