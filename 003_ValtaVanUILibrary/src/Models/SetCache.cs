/*
 * Holds one string key and its string value.
 */
namespace ValtaVan.UILibrary.Models;

public class SetCache
{
    public string Key { get; set; }
    public string Value { get; set; }
}
