/*
 * Loads the user's detailed plans on initialization, sorts them newest first by publish date, then
 * clears the loading flag. Clearing the flag switches the markup from the spinner to either the
 * list or the empty message. Choosing a plan first closes this screen through the back callback
 * and the page stack, and only then hands the plan to the import callback.
 */
using ValtaVan.Models.FoodApi;
using ValtaVan.UILibrary.Components.MainLayout;
using ValtaVan.UILibrary.Extensions;
using ValtaVan.UILibrary.Models;
using ValtaVan.UILibrary.Services.Interfaces;
using Microsoft.AspNetCore.Components;

namespace ValtaVan.UILibrary.Components.LogFood;
public partial class ImportFromPlans
{
    [CascadingParameter]
    public MainLayoutWeb MainLayout { get; set; } = null!;
    [Parameter]
    public EventCallback OnBack { get; set; }
    [Parameter]
    public EventCallback<DayMealPlanViewItem> OnImportFromProfile { get; set; }
    [Inject]
    private IPageStackService _pageStackService { get; set; } = null!;
    [Inject]
    private IValtaVanService _valtavanService { get; set; } = null!;


    protected override async Task OnInitializedAsync()
    {
        MainLayout.ShowNav = false;

        var plans = await _valtavanService.GetDetailedPlans();
        _planTemplates = plans.OrderByDescending(p => p.PublishDate).ToArray();

        _importFromProfileIsLoading = false;
    }

    /// <summary>
    /// Builds the parameter map for rendering this component dynamically. The keys come from
    /// nameof, so renaming either property keeps them in step.
    /// </summary>
    public static Dictionary<string, object?> GetParameters(EventCallback onBack,
                                                            EventCallback<DayMealPlanViewItem> onImportFromProfile)
        => new() { { nameof(OnBack), onBack },
                   { nameof(OnImportFromProfile), onImportFromProfile } };

    private async Task OnImport(DayMealPlanViewItem plan)
    {
        // The close runs before the import is raised, so the plan reaches the caller after this
        // page has been popped.
        await CloseImportFromProfile();
        await OnImportFromProfile.InvokeAsync(plan);
    }
    private async Task CloseImportFromProfile()
    {
        await OnBack.InvokeAsync();
        _pageStackService.PopPage();
    }

    private bool _importFromProfileIsLoading = true;
    protected IReadOnlyList<DayMealPlanViewItem> _planTemplates = new List<DayMealPlanViewItem>();
}
