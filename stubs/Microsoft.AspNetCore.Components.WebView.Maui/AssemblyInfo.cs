// Stand-in for the Microsoft.AspNetCore.Components.WebView.Maui package (BlazorWebView); not the real library.
// Lets XAML name <BlazorWebView> and <RootComponent> without a prefix.
[assembly: Microsoft.Maui.Controls.XmlnsDefinition(
    "http://schemas.microsoft.com/dotnet/2021/maui", "Microsoft.AspNetCore.Components.WebView.Maui")]
