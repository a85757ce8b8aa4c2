/*
 * Models one grocery-list entry with a GUID-string id, selection flag and description, and formats
 * its brand, amount and unit into short text.
 */
namespace ValtaVan.Models.GroceryList;

public class GroceryItem
{
    public string Id { get; init; } = Guid.NewGuid().ToString();
    public string? Name { get; set; }
    public string? BrandName { get; set; }
    public double Value { get; set; }
    public string? UnitName { get; set; }
    public bool Selected { get; set; }
    public string? Description { get; set; }

    /// <summary>
    /// The brand is included only when it is not null or whitespace, and the unit only when it is
    /// not null, so an empty unit still adds a trailing space. Value is rounded to two decimals.
    /// For example, brand Acme, 1.2345 and kg gives "Acme, 1.23 kg", while no brand and no unit
    /// gives "1.23".
    /// </summary>
    public string ToDescription()
    {
        if (!string.IsNullOrWhiteSpace(BrandName))
        {
            if (UnitName != null)
            {
                return $"{BrandName}, {Math.Round(Value, 2)} {UnitName}";
            }

            return $"{BrandName}, {Math.Round(Value, 2)}";
        }

        if (UnitName != null)
        {
            return $"{Math.Round(Value, 2)} {UnitName}";
        }

        return $"{Math.Round(Value, 2)}";
    }
}
