/*
 * Refers to a saved grocery list by id and username, together with a long timestamp.
 */
namespace ValtaVan.Models.SavedRecipe;

public class SavedGroceryRequest
{
    public string? Id { get; set; }
    public string? Username { get; set; } 
    public long Timestamp { get; set; }
}
