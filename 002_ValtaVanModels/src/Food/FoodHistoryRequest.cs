/*
 * Carries an optional list of food entries together with a long timestamp.
 */
namespace ValtaVan.Models.Food;

public class FoodHistoryRequest
{
    public List<FoodDetailItem>? FoodHistory { get; set; }
    public long Timestamp { get; set; }
}
