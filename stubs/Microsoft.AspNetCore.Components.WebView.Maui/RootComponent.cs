// Stand-in for the Microsoft.AspNetCore.Components.WebView.Maui package (BlazorWebView); not the real library.
using System.Collections.ObjectModel;

namespace Microsoft.AspNetCore.Components.WebView.Maui;

/// <summary>A Razor component rendered into the host page at <see cref="Selector"/>.</summary>
public class RootComponent
{
    public string? Selector { get; set; }

    public Type? ComponentType { get; set; }
}

public class RootComponentsCollection : ObservableCollection<RootComponent>
{
}
