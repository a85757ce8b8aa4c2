/*
 * Settable state for the selected day, user and log permissions, plus a keyed store of
 * DayMealPlanViewItem plans and two cache-clearing calls. RecipeScrollableNutrientTotal writes
 * RecipeHeaderPosition when its nutrition header is scrolled.
 */
using ValtaVan.Models.Logging;
using ValtaVan.Models.Permissions;
using ValtaVan.UILibrary.Models;

namespace ValtaVan.UILibrary.Services.Interfaces;

public interface IDaySelectionService
{
    LogPermissions LogPermissions { get; set; }
    DateTime DaySelected { get; set; }
    string UsernameSelected { get; set; }
    string FullNameSelected { get; set; }
    NutritionHeaderPositionType PlanHeaderPosition { get; set; }
    NutritionHeaderPositionType RecipeHeaderPosition { get; set; }
    void SetPlan(string key, DayMealPlanViewItem plan);
    DayMealPlanViewItem GetPlan(string key);
    bool ContainsPlan(string key);
    void DeleteLogCache();
    void DeleteAllCache();
}
