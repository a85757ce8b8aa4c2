/*
 * Code-behind of a filter page that offers one diet and one food category, each list led by an
 * "All" entry. It starts from DietChecked and CategoryChecked and turns off the layout's
 * navigation. It leaves in one of two ways: it pops itself off the page stack, then either runs
 * OnGoBack or passes the selected pair to OnFilterChange. GetParameters builds the parameter
 * dictionary that IPageStackService push calls take.
 */
using Microsoft.AspNetCore.Components;
using ValtaVan.Models.Feed;
using ValtaVan.UILibrary.Components.MainLayout;
using ValtaVan.UILibrary.Services.Interfaces;

namespace ValtaVan.UILibrary.Components.Search;

// Picks the diet and the food category of the recipe grid ("All" for no filter); the page pops
// itself and then tells the search page.
public partial class SearchPageFilter : ComponentBase
{
    [CascadingParameter]
    public MainLayoutWeb? WebLayout { get; set; }

    [Parameter]
    public DietType DietChecked { get; set; }

    [Parameter]
    public FoodCategoryType CategoryChecked { get; set; }

    [Parameter]
    public EventCallback<(DietCheckboxItem, FoodCategoryCheckboxItem)> OnFilterChange { get; set; }

    [Parameter]
    public EventCallback OnGoBack { get; set; }

    [Inject]
    private IPageStackService _pageStackService { get; set; } = null!;

    private IReadOnlyList<DietCheckboxItem> _diets = Array.Empty<DietCheckboxItem>();

    private IReadOnlyList<FoodCategoryCheckboxItem> _categories = Array.Empty<FoodCategoryCheckboxItem>();

    private DietCheckboxItem _dietSelected = null!;

    private FoodCategoryCheckboxItem _categorySelected = null!;

    /// <summary>
    /// Keys come from nameof, so they match the parameter properties Blazor sets from the
    /// dictionary.
    /// </summary>
    public static Dictionary<string, object> GetParameters(DietType dietChecked, FoodCategoryType categoryChecked,
        EventCallback<(DietCheckboxItem, FoodCategoryCheckboxItem)> onFilterChange, EventCallback onGoBack) =>
        new Dictionary<string, object>
        {
            { nameof(DietChecked), dietChecked },
            { nameof(CategoryChecked), categoryChecked },
            { nameof(OnFilterChange), onFilterChange },
            { nameof(OnGoBack), onGoBack }
        };

    protected override void OnInitialized()
    {
        // Needs a cascaded MainLayoutWeb; without one this throws.
        WebLayout!.ShowNav = false;

        // Prepend puts the "All" entry first, ahead of any lookup entries.
        _diets = DietLookup.ToCheckboxs()
            .Prepend(new DietCheckboxItem { Id = "diet_all", Name = "All", DietType = DietType.All }).ToArray();
        _categories = FoodCategoryLookup.ToCheckboxs()
            .Prepend(new FoodCategoryCheckboxItem { Id = "category_all", Name = "All", CategoryType = FoodCategoryType.All }).ToArray();

        // First throws when nothing matches, so the checked values must be All or listed by the
        // lookups; DietType.All picks the prepended entry.
        _dietSelected = _diets.First(d => d.DietType == DietChecked);
        _categorySelected = _categories.First(c => c.CategoryType == CategoryChecked);
    }

    /// <summary>
    /// Popping first means the callback runs after this page has left the stack.
    /// </summary>
    private async Task GoBack()
    {
        _pageStackService.PopPage();
        await OnGoBack.InvokeAsync();
    }

    private async Task ApplyFilter()
    {
        _pageStackService.PopPage();
        await OnFilterChange.InvokeAsync((_dietSelected, _categorySelected));
    }
}
