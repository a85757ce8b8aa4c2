/*
 * Refers to a saved plan by id and username, together with a long timestamp.
 */
namespace ValtaVan.Models.SavedPlan;

public class SavedPlanRequest
{
    public string? Id { get; set; }
    public string? Username { get; set; } 
    public long Timestamp { get; set; }
}
