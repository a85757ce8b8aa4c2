/*
 * Returns a profile's recipe overview list and plan overview list, each defaulting to an empty
 * array rather than null.
 */
using ValtaVan.Models.Plan;
using ValtaVan.Models.Recipe;

namespace ValtaVan.Models.Profile;

public class ProfileResponse
{
    public IReadOnlyList<RecipeOverviewItem> RecipeOverviewItems { get; set; } = Array.Empty<RecipeOverviewItem>();
    public IReadOnlyList<PlanOverviewItem> PlanOverviewItems { get; set; } = Array.Empty<PlanOverviewItem>();
}
