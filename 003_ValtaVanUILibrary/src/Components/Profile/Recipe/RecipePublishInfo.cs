/*
 * Holds the input for publishing a recipe. Servings default to 1, and the diet and category
 * checkbox lists are filled from DietLookup and FoodCategoryLookup when the object is constructed.
 */
using ValtaVan.Models.Feed;
using ValtaVan.UILibrary.Models;
using System.Collections.Generic;

namespace ValtaVan.UILibrary.Components.Profile.Recipe
{
    public class RecipePublishInfo
    {
        public string RecipeName { get; set; }
        public int RecipeServings { get; set; } = 1;
        public bool CameFromSearchToAdd { get; set; }
        public IReadOnlyList<DietCheckboxItem> Diets { get; set; } = DietLookup.ToCheckboxs();
        public IReadOnlyList<FoodCategoryCheckboxItem> Categories { get; set; } = FoodCategoryLookup.ToCheckboxs();
    }
}
