/*
 * Represents one day's plan of meals for the UI and converts it to and from its stored, hashed and
 * summary forms. Create builds it from a PlanDetailItem. ToDatabaseModel, ToHashModel and
 * ToOverviewItem convert it back out, and ToDatabaseModel and ToHashModel rebuild the meal list
 * through MealViewItem. Nutrient totals are never stored: every read of NutrientLookUp, and each
 * hash or overview conversion, recomputes them by adding up the meals' own computed totals. The
 * copy constructor rebuilds meals, recipe summaries and ingredients as new objects, and AreEqual
 * compares two plans field by field and position by position.
 */
using ValtaVan.Models;
using ValtaVan.Models.FoodApi;
using ValtaVan.Models.Hash;
using ValtaVan.Models.Plan;
using ValtaVan.Models.Recipe;
using ValtaVan.UILibrary;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValtaVan.UILibrary.Models
{
    public class DayMealPlanViewItem: IMacroItem
    {
        /// <summary>
        /// A fresh GUID string is assigned per instance unless Create or the copy constructor
        /// overwrites it.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string Name { get; set; } = string.Empty;
        public string Author { get; set; }
        public string EditedBy { get; set; }
        public bool IsFavorited { get; set; }
        public DateTime PublishDate { get; set; }
        /// <summary>
        /// Starts as an empty array so the nutrient totals, the conversions and AreEqual can walk
        /// Meals without a null check; Create also turns a null source list into an empty one.
        /// </summary>
        public IReadOnlyList<MealViewItem> Meals { get; set; } = Array.Empty<MealViewItem>();


        public DayMealPlanViewItem()
        {
            
        }
        /// <summary>
        /// Keeps the same Id as the source. Meals, recipe summaries and ingredients are rebuilt as
        /// new objects, and each recipe's nutrient dictionary is copied into a new one, so changing
        /// those collections on one plan leaves the other unchanged. FoodTypes and DietTypes are
        /// assigned as they are rather than rebuilt. Expects plan, its meals, their recipes and
        /// each recipe's nutrient lookup to be non-null.
        /// </summary>
        public DayMealPlanViewItem(DayMealPlanViewItem plan)
        {
            Id = plan.Id;
            Name = plan.Name;
            Author = plan.Author;
            EditedBy = plan.EditedBy;
            IsFavorited = plan.IsFavorited;
            PublishDate = plan.PublishDate;
            Meals = plan.Meals.Select(m => new MealViewItem
            {
                Id = m.Id,
                Name = m.Name,
                Recipes = m.Recipes.Select(r => new RecipeServingsAmountViewItem
                {
                    Recipe = new ValtaVan.Models.Recipe.RecipeSummaryItem

                    {
                        Id = r.Recipe.Id,
                        Name = r.Recipe.Name,
                        ServingsInRecipe = r.Recipe.ServingsInRecipe,
                        NutrientLookUp = r.Recipe.NutrientLookUp.ToDictionary(k=> k.Key, v=> v.Value),
                        IsFavorited = r.Recipe.IsFavorited,
                        Author = r.Recipe.Author,
                        EditedBy = r.Recipe.EditedBy,
                        FoodTypes = r.Recipe.FoodTypes,
                        DietTypes = r.Recipe.DietTypes,

                    },
                    Servings = r.Servings,

                }).ToArray(),   
                Ingredients = m.Ingredients.Select(i => new FoodViewItem(i)).ToArray(),

            }).ToArray();
        }
        public string DisplayText => Name;
        /// <summary>
        /// Recomputed on every read, so it always reflects the current meals but walks every meal's
        /// ingredients and recipes each time.
        /// </summary>
        public IDictionary<NutrientType, double?> NutrientLookUp { get => GenerateTotalNutrients(); }

        /// <summary>
        /// Carries no nutrient totals, unlike ToHashModel.
        /// </summary>
        public PlanDetailItem ToDatabaseModel()
        {
            return new PlanDetailItem()
            {
                Id = Id,
                Name = Name,
                IsFavorited = IsFavorited,
                Author = Author,
                EditedBy = EditedBy,
                PublishDate = PublishDate,
                Meals = Meals.Select(m => m.ToDatabaseModel()).ToArray(),

            };
        }
        /// <summary>
        /// Same fields as ToDatabaseModel plus a freshly computed nutrient total, so the hash model
        /// holds the totals as of this call.
        /// </summary>
        public PlanHashItem ToHashModel()
        {
            return new PlanHashItem()
            {
                Id = Id,
                Name = Name,
                IsFavorited = IsFavorited,
                Author = Author,
                EditedBy = EditedBy,
                PublishDate = PublishDate,
                Meals = Meals.Select(m => m.ToDatabaseModel()).ToArray(),
                NutrientLookUp = GenerateTotalNutrients(),
            };
        }
        /// <summary>
        /// Carries no author, editor or meals, only identity, name, date and the computed totals.
        /// </summary>
        public PlanOverviewViewItem ToOverviewItem()
        {
            return new PlanOverviewViewItem()
            {
                Id = Id,
                IsFavorited = IsFavorited,
                Name = Name,
                NutrientLookUp = GenerateTotalNutrients(),
                PublishDate = PublishDate,
            };
        }
        /// <summary>
        /// A null Meals on the source yields an empty list instead of null, and each meal goes
        /// through MealViewItem.Create.
        /// </summary>
        public static DayMealPlanViewItem Create(PlanDetailItem plan)
        {
            DayMealPlanViewItem output = new DayMealPlanViewItem()
            {
                Id = plan.Id,
                Name = plan.Name,  
                IsFavorited = plan.IsFavorited,
                Author = plan.Author,
                EditedBy = plan.EditedBy,
                PublishDate = plan.PublishDate,
                Meals = plan.Meals?.Select(MealViewItem.Create).ToArray()??Array.Empty<MealViewItem>(),
            };
            return output;
        }

        /// <summary>
        /// Compares by position, so the same meals in a different order count as different. Meal
        /// Ids are not compared, only meal names, counts and contents. Recipes are compared on
        /// Servings and the recipe summary's own AreEqual, and ingredients on
        /// FoodViewItem.AreEqual. plan must be non-null.
        /// </summary>
        public bool AreEqual(DayMealPlanViewItem plan)
        {
            if(Id!= plan.Id) return false;
            if(Name!= plan.Name)return false;
            if(Author!= plan.Author)return false;
            if(EditedBy!= plan.EditedBy)return false;
            if(IsFavorited!= plan.IsFavorited)return false;
            if(PublishDate!= plan.PublishDate)return false;
            if(Meals.Count!= plan.Meals.Count)return false;
            for(int i=0;i<Meals.Count;i++)
            {
                if(Meals[i].Name!= plan.Meals[i].Name)return false;
                if (Meals[i].Recipes.Count != plan.Meals[i].Recipes.Count) return false;
                if (Meals[i].Ingredients.Count != plan.Meals[i].Ingredients.Count) return false;
                for (int j=0;j<Meals[i].Ingredients.Count;j++)
                {
                    if (!Meals[i].Ingredients[j].AreEqual(plan.Meals[i].Ingredients[j])) return false;
                }
                for (int j=0;j<Meals[i].Recipes.Count;j++)
                {
                    if (Meals[i].Recipes[j].Servings != plan.Meals[i].Recipes[j].Servings) return false;
                    if (!Meals[i].Recipes[j].Recipe.AreEqual(plan.Meals[i].Recipes[j].Recipe)) return false;
                }

            }
            return true;
        }

        /// <summary>
        /// Adds up each meal's totals nutrient by nutrient and skips null values, so a nutrient
        /// that no meal reports is left out of the result instead of appearing as zero. Example:
        /// breakfast protein 20 and lunch protein 35 give 55, and if both meals report fat as null,
        /// fat is absent.
        /// </summary>
        private IDictionary<NutrientType, double?> GenerateTotalNutrients()
        {
            IDictionary<NutrientType, double?> output = new Dictionary<NutrientType, double?>();
            foreach(var meal in Meals)
            {
                var lookUp = meal.NutrientLookUp;
                // GetValues lists every name, so Distinct keeps enum members that share one
                // numeric value from being summed twice.
                foreach (NutrientType n in Enum.GetValues(typeof(NutrientType)).Cast<NutrientType>().Distinct())
                {
                    if (lookUp.TryGetValue(n, out var newValue) && newValue.HasValue)
                    {
                        if (output.TryGetValue(n, out var oldValue))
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
            return output;
        }
    }

}
