/*
 * Wraps one optional grocery list together with a long timestamp.
 */
namespace ValtaVan.Models.GroceryList;

public class GroceryListRequest
{
    public long Timestamp { get; set; }
    public GroceryList? GroceryList { get; set; }
}
