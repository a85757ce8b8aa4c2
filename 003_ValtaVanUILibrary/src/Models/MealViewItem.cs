/*
 * Represents one meal as standalone ingredients plus recipes with serving counts, and totals their
 * nutrients for the UI. Create builds it from a MealDetailItem, and ToDatabaseModel converts it
 * back, mapping Ingredients to the stored Foods list. NutrientLookUp is recomputed on every read
 * from the ingredients' scaled nutrients and from each recipe's nutrients multiplied by its
 * servings.
 */
using ValtaVan.Models;
using ValtaVan.Models.FoodApi;
using ValtaVan.Models.Plan;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValtaVan.UILibrary.Models
{
    public class MealViewItem:IMacroItem
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string Name { get; set; }
        /// <summary>
        /// Both lists default to empty arrays so totals and conversions can iterate without null
        /// checks.
        /// </summary>
        public IReadOnlyList<RecipeServingsAmountViewItem> Recipes { get; set; }= Array.Empty<RecipeServingsAmountViewItem>();
        public IReadOnlyList<FoodViewItem> Ingredients { get; set; } = Array.Empty<FoodViewItem>();
        public string DisplayText => Name;

        public IDictionary<NutrientType, double?> NutrientLookUp { get => GenerateTotalNutrients(); }

        public MealDetailItem ToDatabaseModel()
        {
            return new MealDetailItem()
            {
                Id = Id,
                Name = Name,
                Recipes = Recipes.Select(r => r.ToDatabaseModel()).ToArray(),
                Foods = Ingredients.Select(r => r.ToDatabaseModel()).ToArray(),

            };
        }

        /// <summary>
        /// Null Recipes or Foods on the source become empty arrays.
        /// </summary>
        public static MealViewItem Create(MealDetailItem meal)
        {
            MealViewItem output = new MealViewItem
            {
                Id = meal.Id,
                Name = meal.Name,
                Recipes = meal.Recipes?.Select(r => RecipeServingsAmountViewItem.Create(r)).ToArray() ?? Array.Empty<RecipeServingsAmountViewItem>(),
                Ingredients = meal.Foods?.Select(f => FoodViewItem.Create(f)).ToArray() ?? Array.Empty<FoodViewItem>(),

            };
            return output;
        }

        /// <summary>
        /// Ingredients add their already scaled values, and recipe values are multiplied by
        /// Servings. Null values are skipped, and nutrients that no item reports are left out.
        /// Example: an ingredient with 8 protein and a recipe with 10 at 2 servings give 28.
        /// </summary>
        private IDictionary<NutrientType, double?> GenerateTotalNutrients()
        {
            IDictionary<NutrientType, double?> output = new Dictionary<NutrientType, double?>();
            foreach (var ingredient in Ingredients)
            {
                var lookUp = ingredient.NutrientLookUp;
                // Distinct keeps enum members that share one numeric value from being added twice.
                foreach (NutrientType n in Enum.GetValues(typeof(NutrientType)).Cast<NutrientType>().Distinct())
                {
                    if(lookUp.TryGetValue(n, out var newValue)&& newValue.HasValue)
                    {
                        if(output.TryGetValue(n,out var oldValue))
                        {
                            output[n] = oldValue + newValue;

                        }
                        else
                        {
                            output[n] = newValue;
                        }

                    }
                }

            }
            foreach(var r in Recipes)
            {
                var lookUp = r.Recipe.NutrientLookUp;
                foreach (NutrientType n in Enum.GetValues(typeof(NutrientType)).Cast<NutrientType>().Distinct())
                {
                    if(lookUp.TryGetValue(n,out var newValue)&& newValue.HasValue)
                    {
                        if (output.TryGetValue(n,out var oldValue))
                        {
                            output[n] = oldValue + (newValue*r.Servings);
                        }
                        else
                        {
                            output[n] = newValue*r.Servings;
                        }
                    }
                }
            }
            return output;

        }

    }
}
