/*
 * Refers to a saved recipe by id and username, together with a long timestamp.
 */
namespace ValtaVan.Models.SavedRecipe;

public class SavedRecipeRequest
{
    public string? Id { get; set; }
    public string? Username { get; set; } 
    public long Timestamp { get; set; }
}
