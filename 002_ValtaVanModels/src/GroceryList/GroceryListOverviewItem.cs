/*
 * Holds only a grocery list's id and name, without its items.
 */
namespace ValtaVan.Models.GroceryList;

public class GroceryListOverviewItem
{
    public string? Id { get; set; }
    public string? Name { get; set; }
}
