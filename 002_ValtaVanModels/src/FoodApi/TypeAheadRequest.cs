/*
 * Request body with the text to complete in a food search.
 */
namespace ValtaVan.Models.FoodApi;

public class TypeAheadRequest
{
    public string? Query { get; set; }
}
