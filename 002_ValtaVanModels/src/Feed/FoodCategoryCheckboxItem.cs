/*
 * One meal category filter checkbox; the UI toggles IsChecked on it.
 */
namespace ValtaVan.Models.Feed;

public class FoodCategoryCheckboxItem
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public bool IsChecked { get; set; }
    public FoodCategoryType CategoryType { get; set; }
}
