/*
 * Pairs a recipe view item with an integer amount.
 */
namespace ValtaVan.UILibrary.Models;

public class RecipeSelected
{
    public RecipeViewItem Recipe { get; set; }
    public int Amount { get; set; }
}
