/*
 * Pages are pushed as ComponentBase types with an optional parameter dictionary, like the one
 * SearchPageFilter.GetParameters builds. They go on the current or a given TabType and are popped
 * once or twice; SearchPageFilter pops itself. Both events carry a TabType.
 */
using Microsoft.AspNetCore.Components;

namespace ValtaVan.UILibrary.Services.Interfaces;

public interface IPageStackService
{
    event PageStackEvent OnChange;
    event TabChangedNotification OnTabChanged;
    TabType CurrentTab { get; set; }
    void Initialize(string username);
    void ResetStacks();
    void PushPage<T>(Dictionary<string, object> parameters = null) where T : ComponentBase;
    void NavigateToPageOnSpecifiedTab<T>(TabType tabType, Dictionary<string, object> parameters = null) where T : ComponentBase;
    void PushPageOnSpecificStack<T>(TabType tabType, Dictionary<string, object> parameters = null) where T : ComponentBase;
    void PopPage();
    void PopPageTwice();
    void ResetTabDontNavigate(TabType tabType);
    (RenderFragment, string, bool)[] GetPages(TabType tabType);
    void SetDefaults(TabType tabType);
}
