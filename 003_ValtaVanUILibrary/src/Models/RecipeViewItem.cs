/*
 * Editable recipe built from food view items, whose nutrient totals and per-serving values are
 * recomputed from the foods on every read. Create builds one from a stored detail item.
 * ToDatabaseModel, ToHashModel and ToOverviewItem turn it back into stored, hashed and overview
 * shapes, and only the last two carry the computed per-serving nutrients. AreEqual compares two
 * instances field by field and food by food.
 */
using ValtaVan.Models;
using ValtaVan.Models.Feed;
using ValtaVan.Models.Food;
using ValtaVan.Models.FoodApi;
using ValtaVan.Models.Recipe;
using Newtonsoft.Json;

namespace ValtaVan.UILibrary.Models;

public class RecipeViewItem : IMacroItem
{
    /// <summary>
    /// A fresh GUID gives each new recipe its own id; Create and the copy constructor overwrite it.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Starts as an empty list so a new recipe can be summed and compared without a null check.
    /// </summary>
    public IReadOnlyList<FoodViewItem> Foods { get; set; } = new List<FoodViewItem>();

    public RecipeViewItem() { }

    public RecipeViewItem(RecipeViewItem recipe) 
    {
        Id = recipe.Id;
        Name = recipe.Name;
        ServingsInRecipe = recipe.ServingsInRecipe;
        // Each food is copied into a new FoodViewItem, while the diet and food type lists are
        // shared with the source.
        Foods = recipe.Foods.Select(i => new FoodViewItem(i)).ToArray();
        Instructions = recipe.Instructions;
        PublishDate = recipe.PublishDate;
        Author = recipe.Author;
        IsFavorited = recipe.IsFavorited;
        EditedBy = recipe.EditedBy;
        FoodTypes = recipe.FoodTypes;
        DietTypes = recipe.DietTypes;
    }

    public string Instructions { get; set; }
    /// <summary>
    /// When the recipe was first published.
    /// </summary>
    public DateTime PublishDate { get; set; }
    public int ServingsInRecipe { get; set; }
    public string Author { get; set; }
    public string EditedBy { get; set; }
    public bool IsFavorited { get; set; }
    public IReadOnlyList<DietType> DietTypes { get; set; }
    public IReadOnlyList<FoodCategoryType> FoodTypes { get; set; }
    public string DisplayText => GenerateDisplayText();
    public IDictionary<NutrientType, double?> TotalNutrientLookUp => GenerateTotalNutrients();
    /// <summary>
    /// Both properties rebuild their dictionaries from Foods on each access, so repeated reads redo
    /// the whole sum.
    /// </summary>
    public IDictionary<NutrientType, double?> NutrientLookUp => GenerateNutrientsPerServing();

    public RecipeDetailItem ToDatabaseModel()
    {
        return new RecipeDetailItem
        {
            Id = Id,
            Name = Name,
            ServingsInRecipe = ServingsInRecipe,
            Instructions = Instructions,
            PublishDate = PublishDate,
            Foods = Foods.Select(i => i.ToDatabaseModel()).ToArray(),
            Author = Author,
            EditedBy = EditedBy,
            IsFavorited = IsFavorited,
            FoodTypes = FoodTypes,
            DietTypes = DietTypes
        };
    }

    /// <summary>
    /// Carries the same fields as ToDatabaseModel plus the per-serving nutrients, so a change in
    /// any food's values changes the hash model.
    /// </summary>
    public RecipeHashItem ToHashModel()
    {
        return new RecipeHashItem()
        {
            Id = Id,
            Name = Name,
            ServingsInRecipe = this.ServingsInRecipe,
            Instructions = this.Instructions,
            PublishDate = PublishDate,
            Foods = Foods.Select(i => i.ToDatabaseModel()).ToArray(),
            Author = Author,
            EditedBy = EditedBy,
            IsFavorited = IsFavorited,
            FoodTypes = FoodTypes,
            DietTypes = DietTypes,
            NutrientLookUp = GenerateNutrientsPerServing()
        };
    }
    public RecipeOverviewViewItem ToOverviewItem()
    {
        return new RecipeOverviewViewItem(
            new RecipeOverviewItem()
            {
                FoodTypes = this.FoodTypes,
                IsFavorited = this.IsFavorited,
                Author = this.Author,
                DietTypes = this.DietTypes,
                EditedBy = this.EditedBy,
                Id = this.Id,
                Name = this.Name,
                NutrientLookUp = this.GenerateNutrientsPerServing(),
                PublishDate = this.PublishDate
            });
    }

    /// <summary>
    /// A null Foods collection on the stored item becomes an empty array, keeping Foods non-null
    /// for the nutrient sums and AreEqual.
    /// </summary>
    public static RecipeViewItem Create(RecipeDetailItem recipe)
    {
        var result = new RecipeViewItem
        {
            Id = recipe.Id,
            Name = recipe.Name,
            ServingsInRecipe = recipe.ServingsInRecipe,
            Instructions = recipe.Instructions,
            PublishDate = recipe.PublishDate,
            Foods = recipe.Foods?.Select(f => FoodViewItem.Create(f)).ToArray() ?? Array.Empty<FoodViewItem>(),
            IsFavorited = recipe.IsFavorited,
            Author = recipe.Author,
            EditedBy = recipe.EditedBy,
            FoodTypes = recipe.FoodTypes,
            DietTypes = recipe.DietTypes
        };
        return result;
    }

    /// <summary>
    /// Foods must match in the same order, FoodTypes and DietTypes are not compared, and a null
    /// argument throws.
    /// </summary>
    public bool AreEqual(RecipeViewItem recipe)
    {
        if (this.Id != recipe.Id) return false;
        if (this.Name != recipe.Name) return false;
        if (this.ServingsInRecipe != recipe.ServingsInRecipe) return false;
        if (this.Author != recipe.Author) return false;
        if (this.IsFavorited != recipe.IsFavorited) return false;
        if (this.EditedBy != recipe.EditedBy) return false;
        if (this.Instructions != recipe.Instructions) return false;
        if (this.PublishDate != recipe.PublishDate) return false;
        if (this.Foods.Count != recipe.Foods.Count) return false;
        
        for (int i = 0; i < this.Foods.Count; i++)
        {
            if (!this.Foods[i].AreEqual(recipe.Foods[i])) return false;
        }
        return true;
    }

    /// <summary>
    /// Sums each nutrient across all foods, skipping missing or null values, so a nutrient that no
    /// food supplies is left out rather than stored as null. For example, two foods with Protein 12
    /// and 8 give 20.
    /// </summary>
    private IDictionary<NutrientType, double?> GenerateTotalNutrients()
    {
        var nutrientLookups = new Dictionary<NutrientType, double?>();
        foreach (var foodItem in Foods)
        {
            var foodLookup = foodItem.NutrientLookUp;
            // Enum.GetValues lists a value once per name, and Distinct keeps a value shared by two
            // names from being added twice for the same food.
            foreach (NutrientType nutrientType in Enum.GetValues(typeof(NutrientType)).Cast<NutrientType>().Distinct())
            {
                if (foodLookup.TryGetValue(nutrientType, out var nutrientValue))
                {
                    if (nutrientValue is not null)
                    {
                        // Only non-null values are ever stored, so the running total read here is
                        // never null.
                        if (nutrientLookups.TryGetValue(nutrientType, out var nutrientTotalValue))
                        {
                            nutrientLookups[nutrientType] = nutrientTotalValue + nutrientValue;
                        }
                        else
                        {
                            nutrientLookups[nutrientType] = nutrientValue;
                        }
                    }
                }
            }
        }
        return nutrientLookups;
    }
    private IDictionary<NutrientType, double?> GenerateNutrientsPerServing()
    {
        // Totals are divided by ServingsInRecipe in double arithmetic: 600 calories over 4
        // servings gives 150, and a ServingsInRecipe of 0 yields infinity or NaN instead of
        // throwing.
        return GenerateTotalNutrients().ToDictionary(
            k => k.Key,
            v => v.Value / ServingsInRecipe
            );
    }

    private string GenerateDisplayText()
    {
        // A null Name prints as empty, giving for example "Soup (4 servings)" or " (4 servings)".
        return $"{Name ?? string.Empty} ({ServingsInRecipe} servings)";
    }
}
