/*
 * Keeps a stack of sign-in pages as render fragments, each tagged with a fresh GUID string.
 * Pushes, pops and resets raise OnChange so subscribers can redraw. GetPages returns the pages
 * ordered bottom to top, with the top page flagged as last.
 */
using ValtaVan.UILibrary.Components.Landing;
using ValtaVan.UILibrary.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ValtaVan.UILibrary.Services;

public class SignInStackService : ISignInStackService
{
    private Stack<(RenderFragment component, string id)> _popupStack = new Stack<(RenderFragment component, string id)>();

    public event SignInStackEvent OnChange;

    public (RenderFragment component, string id, bool isLast)[] GetPages()
    {
        // Stack.ToArray lists the top page first, so reversing puts the oldest page at index 0 and
        // the current page at the end, where isLast is true.
        var array = _popupStack.ToArray();
        Array.Reverse(array);

        var response = new (RenderFragment component, string id, bool isLast)[array.Length];

        for (int i = 0; i < array.Length; i++)
        {
            response[i] = (array[i].component, array[i].id, i == array.Length - 1);
        }

        return response;
    }

    public void PopPage()
    {
        // Popping an empty stack does nothing and raises no event.
        if (_popupStack.Count > 0)
        {
            _popupStack.Pop();
            OnChange?.Invoke();
        }
    }

    public void PushPage<T>(Dictionary<string, object>? parameters = null)
    {
        // Sequence numbers run 0 for the component and then 1 to n for its parameters, in
        // dictionary order; for example, two parameters get 1 and 2.
        RenderFragment componentRenderer = builder =>
        {
            var sequence = 0;
            builder.OpenComponent(sequence, typeof(T));

            if (parameters != null)
            {
                foreach (var parameter in parameters)
                {
                    sequence++;
                    builder.AddAttribute(sequence, parameter.Key, parameter.Value);
                }
            }

            builder.CloseComponent();
        };
        _popupStack.Push((componentRenderer, Guid.NewGuid().ToString()));
        OnChange?.Invoke();
    }

    public void ResetStack()
    {
        RenderFragment componentRenderer = builder =>
        {
            var sequence = 0;
            builder.OpenComponent(sequence, typeof(SignInPage));
            builder.CloseComponent();
        };


        _popupStack = new Stack<(RenderFragment component, string id)>();
        _popupStack.Push((componentRenderer, Guid.NewGuid().ToString()));
        OnChange?.Invoke();
    }

    public void ClearStackCache()
    {
        // Unlike ResetStack, this raises no OnChange, so listeners keep showing the old pages
        // until the next push, pop or reset.
        _popupStack = new Stack<(RenderFragment component, string id)>();
    }
}
