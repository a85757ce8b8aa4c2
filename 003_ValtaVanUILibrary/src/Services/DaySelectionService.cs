/*
 * Holds the UI's current selections: the chosen day, the selected user's username and full name,
 * the plan and recipe header positions, and log permissions. It also keeps a cache of loaded day
 * meal plans, keyed by string. Most properties simply store and return their value. The one
 * derived value is DaySelected, which falls back to the current time while no day is set.
 * DeleteLogCache drops only the plan cache, while DeleteAllCache also returns every selection to
 * its unset state.
 */
using ValtaVan.Models.Logging;
using ValtaVan.Models.Permissions;
using ValtaVan.UILibrary.Models;
using ValtaVan.UILibrary.Services.Interfaces;
using System;
using System.Collections.Generic;

namespace ValtaVan.UILibrary.Services
{
    public class DaySelectionService : IDaySelectionService
    {
        private DateTime? _daySelected;
        private string _usernameSelected;
        private string _fullNameSelected;
        private NutritionHeaderPositionType _planHeaderPositionType;
        private NutritionHeaderPositionType _recipeHeaderPositionType;
        private LogPermissions _userPermissions;

        public LogPermissions LogPermissions
        {
            get
            {
                return _userPermissions;
            }
            set
            {
                _userPermissions = value;
            }
        }
        public DateTime DaySelected
        {
            get
            {
                // While _daySelected is null, whether never set or cleared by DeleteAllCache, each
                // read returns a fresh DateTime.Now, so two reads can differ.
                return _daySelected ?? DateTime.Now;
            }
            set
            {
                _daySelected = value;
            }
        }
        public string UsernameSelected
        {
            get
            {
                return _usernameSelected;
            }
            set
            {
                _usernameSelected = value;
            }
        }
        public string FullNameSelected
        {
            get
            {
                return _fullNameSelected;
            }
            set
            {
                _fullNameSelected = value;
            }
        }
        public NutritionHeaderPositionType PlanHeaderPosition
        {
            get
            {
                return _planHeaderPositionType;
            }
            set
            {
                _planHeaderPositionType = value;
            }
        }
        public NutritionHeaderPositionType RecipeHeaderPosition
        {
            get
            {
                return _recipeHeaderPositionType;
            }
            set
            {
                _recipeHeaderPositionType = value;
            }
        }
        private IDictionary<string, DayMealPlanViewItem> _loadedPlans = new Dictionary<string, DayMealPlanViewItem>();

        public void SetPlan(string key, DayMealPlanViewItem plan)
        {
            // Indexer assignment overwrites any plan already stored under the same key instead of
            // throwing.
            _loadedPlans[key] = plan;
        }

        public DayMealPlanViewItem GetPlan(string key)
        {
            // Returns null for a missing key rather than throwing; a stored null plan also comes
            // back as null, and only ContainsPlan can tell the two apart.
            if (_loadedPlans.TryGetValue(key, out var planViewItem))
            {
                return planViewItem;
            }
            return null;
        }

        public bool ContainsPlan(string key)
        {
            return _loadedPlans.ContainsKey(key);
        }

        public void DeleteLogCache()
        {
            // Replaces the dictionary instead of clearing it, and leaves the selections and
            // permissions untouched.
            _loadedPlans = new Dictionary<string, DayMealPlanViewItem>();
        }

        public void DeleteAllCache()
        {
            _loadedPlans = new Dictionary<string, DayMealPlanViewItem>();
            // default for an enum is its zero value.
            _planHeaderPositionType = default;
            _recipeHeaderPositionType = default;
            _usernameSelected = null;
            _fullNameSelected = null;
            _daySelected = null;
            _userPermissions = null;
        }
    }
}
