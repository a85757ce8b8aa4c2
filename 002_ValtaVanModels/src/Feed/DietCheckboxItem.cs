/*
 * One diet filter checkbox; the UI toggles IsChecked on it.
 */
namespace ValtaVan.Models.Feed;

public class DietCheckboxItem
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public bool IsChecked { get; set; }
    public DietType DietType { get; set; }
}
