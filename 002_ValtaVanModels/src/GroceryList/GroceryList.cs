/*
 * Groups grocery items under a named list with a GUID-string id; Items starts as an empty array
 * rather than null.
 */
namespace ValtaVan.Models.GroceryList;

public class GroceryList
{
    public string Id { get; init; } = Guid.NewGuid().ToString();
    public string? Name { get; set; }
    public IReadOnlyList<GroceryItem> Items { get; set; } = Array.Empty<GroceryItem>();
}
