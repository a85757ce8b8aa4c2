/*
 * Three tutorial completion flags, each false until set.
 */
namespace ValtaVan.UILibrary.Models;

public class Tutorial
{
    public bool PlansOverviewCompleted { get; set; } = false;
    public bool RecipesOverviewCompleted { get; set; } = false;
    public bool FoodsOverviewCompleted { get; set; } = false;
}
