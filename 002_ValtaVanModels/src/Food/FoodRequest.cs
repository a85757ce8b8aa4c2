/*
 * Wraps a single optional food entry together with a long timestamp.
 */
namespace ValtaVan.Models.Food;

public class FoodRequest
{
    public FoodDetailItem? FoodDetailItem { get; set; }
    public long Timestamp { get; set; }
}
