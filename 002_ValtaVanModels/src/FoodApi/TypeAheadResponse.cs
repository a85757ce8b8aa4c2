/*
 * Type-ahead search results split into common foods and branded foods; either list may be null.
 */
namespace ValtaVan.Models.FoodApi;

public class TypeAheadResponse
{
    public IReadOnlyList<TypeAheadCommon>? Common { get; set; }
    public IReadOnlyList<TypeAheadBranded>? Branded { get; set; }
}

public class TypeAheadCommon
{
    public string? FoodName { get; set; }
    public string? ServingUnit { get; set; }
    public double ServingQty { get; set; }
    public string? PhotoUrl { get; set; }
}

/// <summary>
/// A branded match adds the brand name and NixItemId to the fields a common match has.
/// </summary>
public class TypeAheadBranded
{
    public string? FoodName { get; set; }
    public string? BrandName { get; set; }
    public string? ServingUnit { get; set; }
    public double ServingQty { get; set; }
    public string? NixItemId { get; set; }
    public string? PhotoUrl { get; set; }
}
