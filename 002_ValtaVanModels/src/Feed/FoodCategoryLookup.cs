/*
 * Maps meal categories to display names and fresh checkbox items; FoodCategoryType.All has no
 * entry in the table.
 */
namespace ValtaVan.Models.Feed;

public static class FoodCategoryLookup
{
    private static readonly (FoodCategoryType type, string name)[] Categories =
    {
        (FoodCategoryType.Breakfast, "Breakfast"),
        (FoodCategoryType.Lunch, "Lunch"),
        (FoodCategoryType.Dinner, "Dinner"),
        (FoodCategoryType.Snack, "Snack"),
        (FoodCategoryType.Dessert, "Dessert"),
        (FoodCategoryType.Drink, "Drink"),
    };

    // New items on every call: the checkboxes write IsChecked onto them.
    public static IReadOnlyList<FoodCategoryCheckboxItem> ToCheckboxs()
    {
        // Id is "category_" plus the lower-cased enum name, so Breakfast gives
        // "category_breakfast"; Name comes from the table.
        return Categories.Select(c => new FoodCategoryCheckboxItem
        {
            Id = $"category_{c.type.ToString().ToLower()}", Name = c.name, CategoryType = c.type
        }).ToArray();
    }
}
