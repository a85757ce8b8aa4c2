namespace ValtaVan.Models.Feed;

// The lower-cased name of a member is the name of its recipe tag feed.
public enum DietType
{
    All,
    Vegan,
    Vegetarian,
    Keto,
    Paleo,
    GlutenFree,
    DairyFree,
}
