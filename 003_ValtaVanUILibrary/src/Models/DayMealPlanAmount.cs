/*
 * Pairs a day meal plan with a number of days.
 */
namespace ValtaVan.UILibrary.Models;

public class DayMealPlanAmount
{
    public int NumberDays { get; set; }
    public DayMealPlanViewItem DayMealPlan { get; set; }
}
