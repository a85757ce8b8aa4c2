/*
 * Pairs a day meal plan view item with an integer amount.
 */
namespace ValtaVan.UILibrary.Models;

public class PlanSelected
{
    public DayMealPlanViewItem Plan { get; set; }
    public int Amount { get; set; }
}
