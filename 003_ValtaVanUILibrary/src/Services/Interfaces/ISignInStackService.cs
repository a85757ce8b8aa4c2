/*
 * Unlike IPageStackService, one stack with no TabType; GetPages names its tuple fields component,
 * id and isLast.
 */
using Microsoft.AspNetCore.Components;

namespace ValtaVan.UILibrary.Services.Interfaces;

public interface ISignInStackService
{
    event SignInStackEvent OnChange;
    (RenderFragment component, string id, bool isLast)[] GetPages();
    void PopPage();
    void PushPage<T>(Dictionary<string, object> parameters = null);
    void ResetStack();
    void ClearStackCache();
}
