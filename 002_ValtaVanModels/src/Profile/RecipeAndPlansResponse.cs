/*
 * Returns arrays of full recipe and plan hash items, both starting as empty arrays.
 */
using ValtaVan.Models.Plan;
using ValtaVan.Models.Recipe;

namespace ValtaVan.Models.Profile;

public class RecipeAndPlansResponse
{
    public RecipeHashItem[] RecipeHashItems { get; set; } = Array.Empty<RecipeHashItem>();
    public PlanHashItem[] PlanHashItems { get; set; } = Array.Empty<PlanHashItem>();
}
