/*
 * Describes one selectable unit for a food by its unit name, amount and multiplier.
 */
namespace ValtaVan.Models.Food;

public class FoodMeasure
{
    public string UnitName { get; set; }
    public double Amount { get; set; }
    public double Multiplier { get; set; }
}
