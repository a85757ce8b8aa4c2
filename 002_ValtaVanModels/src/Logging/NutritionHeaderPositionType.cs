namespace ValtaVan.Models.Logging;

// The three panels of the nutrient header; each screen names them its own way.
public enum NutritionHeaderPositionType
{
    Left = 0,
    Macro = Left,
    Macros = Left,
    Normal = Left,
    Center = 1,
    Middle = Center,
    Other = Center,
    Micros = Center,
    Detailed = Center,
    Right = 2,
    SpecialDiet = Right,
}
