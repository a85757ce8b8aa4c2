/*
 * Food add event kinds, where NewFood and Add are one value.
 */
namespace ValtaVan.UILibrary.Models
{
    public enum FoodAddEventType
    {
        Add,
        NewFood = Add,
        EditFood
    }
}
