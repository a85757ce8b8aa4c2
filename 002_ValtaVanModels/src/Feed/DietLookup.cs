/*
 * Maps diets to display names, abbreviations and checkbox items; DietType.All has no entry in the
 * table.
 */
namespace ValtaVan.Models.Feed;

public static class DietLookup
{
    private static readonly (DietType type, string name, string abbreviation)[] Diets =
    {
        (DietType.Vegan, "Vegan", "VG"),
        (DietType.Vegetarian, "Vegetarian", "V"),
        (DietType.Keto, "Keto", "K"),
        (DietType.Paleo, "Paleo", "P"),
        (DietType.GlutenFree, "Gluten Free", "GF"),
        (DietType.DairyFree, "Dairy Free", "DF"),
    };

    // New items on every call: the checkboxes write IsChecked onto them.
    public static IReadOnlyList<DietCheckboxItem> ToCheckboxs()
    {
        // Id is the lower-cased enum name with a prefix: GlutenFree gives "diet_glutenfree".
        return Diets.Select(d => new DietCheckboxItem
        {
            Id = $"diet_{d.type.ToString().ToLower()}", Name = d.name, DietType = d.type
        }).ToArray();
    }

    public static string ToAbbreviation(DietType dietType)
    {
        // A type missing from the table, such as All, yields the default tuple, whose null
        // abbreviation becomes "".
        return Diets.FirstOrDefault(d => d.type == dietType).abbreviation ?? "";
    }
}
