/*
 * Holds one food entry with an amount for the UI and derives its nutrients and serving text from
 * that amount. Nutrient values are stored per unit, and NutrientLookUp multiplies each by
 * UnitAmount and, when set, by Multiplier on every read. Create and ToDatabaseModel convert to and
 * from FoodDetailItem, copying the nutrient dictionary in each direction. The copy constructor
 * duplicates an entry including UiId. AreEqual compares the stored fields other than UiId, Created
 * and FoodMeasures.
 */
using ValtaVan.Models;
using ValtaVan.Models.Food;
using ValtaVan.Models.FoodApi;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValtaVan.UILibrary.Models
{
    public class FoodViewItem:IMacroItem
    {
        /// <summary>
        /// A per-instance GUID kept apart from Id. ToDatabaseModel does not write it and Create
        /// does not read it, so each instance built from a stored food gets a new one while Id
        /// keeps the stored value.
        /// </summary>
        public string UiId { get; set; } = Guid.NewGuid().ToString();
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string Name { get; set; }
        public string BrandName { get; set; }
        public string UnitName { get; set; }
        public long? FoodGroup { get; set; }
        public double? Multiplier { get; set; }
        public IReadOnlyList<FoodMeasure> FoodMeasures { get; set; }
        public double UnitAmount { get; set; }
        public string IngredientStatement { get; set; }
        /// <summary>
        /// Values for a single unit. GenerateNutrients scales them, and a null value stays null
        /// after scaling.
        /// </summary>
        public IDictionary<NutrientType, double?> NutrientLookUpPerUnit { get; set; } = new Dictionary<NutrientType, double?>();
        public string PhotoUrl { get; set; }    
        public DateTime Created { get; set; }
        public IDictionary<NutrientType, double?> NutrientLookUp { get => GenerateNutrients(); }
        public string ServingText { get => GenerateServingText(); }
        /// <summary>
        /// Name, a space, then the serving text, e.g. "Oats 40 g".
        /// </summary>
        public string DisplayText { get => $"{Name} {GenerateServingText()}"; }
        public FoodViewItem()
        {
            
        }
        /// <summary>
        /// Copies UiId as well as Id. The nutrient dictionary is copied into a new one, but the
        /// same FoodMeasures list object is shared.
        /// </summary>
        public FoodViewItem(FoodViewItem food)
        {
            Id = food.Id;
            UiId = food.UiId;
            Name = food.Name;
            BrandName = food.BrandName;
            UnitName = food.UnitName;
            Multiplier = food.Multiplier;
            UnitAmount = food.UnitAmount;
            IngredientStatement = food.IngredientStatement;
            PhotoUrl = food.PhotoUrl;
            NutrientLookUpPerUnit = food.NutrientLookUpPerUnit.ToDictionary(k => k.Key, v => v.Value);
            FoodMeasures = food.FoodMeasures;
            Created = food.Created;
            FoodGroup = food.FoodGroup;

        }

        public FoodDetailItem ToDatabaseModel()
        {
            return new FoodDetailItem()
            {
                Id = Id,
                Name = Name,
                BrandName = BrandName,
                FoodMeasures = FoodMeasures,
                UnitName = UnitName,
                Multiplier = Multiplier,
                UnitAmount = UnitAmount,
                IngredientStatement = IngredientStatement,
                PhotoUrl = PhotoUrl,
                Created = Created,
                FoodGroup = FoodGroup,
                NutrientsPerUnitLookUp = NutrientLookUpPerUnit.ToDictionary(k => k.Key, v => v.Value),
            };
        }
        /// <summary>
        /// A null per-unit nutrient lookup on the source becomes an empty dictionary, so
        /// NutrientLookUp and AreEqual can rely on it being non-null.
        /// </summary>
        public static FoodViewItem Create(FoodDetailItem food)
        {
            FoodViewItem output = new FoodViewItem()
            {
                Id = food.Id,
                Name = food.Name,
                BrandName = food.BrandName,
                FoodMeasures = food.FoodMeasures,
                UnitName = food.UnitName,
                Multiplier = food.Multiplier,
                UnitAmount = food.UnitAmount,
                IngredientStatement = food.IngredientStatement,
                PhotoUrl = food.PhotoUrl,
                Created = food.Created,
                FoodGroup = food.FoodGroup,
                NutrientLookUpPerUnit = food.NutrientsPerUnitLookUp?.ToDictionary(k => k.Key, v => v.Value) ?? new Dictionary<NutrientType, double?>(),

            };
            return output;

        }

        /// <summary>
        /// Returns false for null. The nutrient maps must have the same keys with equal values, and
        /// two nulls count as equal.
        /// </summary>
        public bool AreEqual(FoodViewItem food)
        {
            if(food == null) return false;
            if(Id != food.Id) return false;
            if(Name != food.Name) return false;
            if(BrandName != food.BrandName) return false;
            if(UnitName != food.UnitName) return false;
            if(Multiplier != food.Multiplier) return false;
            if(UnitAmount != food.UnitAmount) return false;
            if(IngredientStatement != food.IngredientStatement) return false;
            if(PhotoUrl != food.PhotoUrl) return false;
            if(FoodGroup != food.FoodGroup) return false;
            if (NutrientLookUpPerUnit.Count != food.NutrientLookUpPerUnit.Count) return false;
            foreach(var n in NutrientLookUpPerUnit)
            {
                if (!food.NutrientLookUpPerUnit.TryGetValue(n.Key, out var n2)) return false;
                if (n.Value != n2) return false;
            }
            return true;
        }


        /// <summary>
        /// Example: per-unit protein 2.5, UnitAmount 4 and Multiplier 1.5 give 15, and with no
        /// Multiplier the result is 10. Each call returns a new dictionary, so edits to the result
        /// are not kept.
        /// </summary>
        private IDictionary<NutrientType, double?> GenerateNutrients()
        {
            if (Multiplier.HasValue)
            {

                return NutrientLookUpPerUnit.ToDictionary(k => k.Key, v => v.Value * UnitAmount * Multiplier);
            }
            else
            {

                return NutrientLookUpPerUnit.ToDictionary(k => k.Key, v => v.Value * UnitAmount);
            }

        }
        /// <summary>
        /// Rounds to two places, trims the unit name and drops it when blank: 1.256 with " cup "
        /// gives "1.26 cup", and with an empty unit just "1.26". The number is formatted with the
        /// current culture.
        /// </summary>
        public string GenerateServingText()
        {
            if (string.IsNullOrWhiteSpace(UnitName))
            {
                return Math.Round(UnitAmount, 2).ToString();
            }
            else
            {
                return $"{Math.Round(UnitAmount, 2)} {UnitName.Trim()}";

            }

        }
        

    }
}
