// Stand-in for the Microsoft.AspNetCore.Components.WebView.Maui package (BlazorWebView); not the real library.
using System.Text.Json;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.FileProviders.Physical;
using Microsoft.Extensions.Primitives;

namespace Microsoft.AspNetCore.Components.WebView.Maui;

/// <summary>
/// The app's web root as its build describes it in &lt;App&gt;.staticwebassets.runtime.json: the app's wwwroot,
/// its scoped CSS bundle, _framework/blazor.webview.js and the Razor class libraries' files under _content/.
/// The manifest is a tree of path segments; a node names a file (content root + sub-path) or, through a
/// pattern, maps the rest of the path onto a content root.
/// </summary>
internal sealed class StaticWebAssetsFileProvider : IFileProvider
{
    private readonly string[] _contentRoots;
    private readonly Node _root;

    public StaticWebAssetsFileProvider(string manifestPath)
    {
        var manifest = JsonSerializer.Deserialize<Manifest>(File.ReadAllText(manifestPath))!;
        _contentRoots = manifest.ContentRoots;
        _root = manifest.Root;
    }

    public IFileInfo GetFileInfo(string subpath)
    {
        var segments = subpath.Split('/', StringSplitOptions.RemoveEmptyEntries);
        var path = new List<Node> { _root };
        foreach (var segment in segments)
        {
            if (path[^1].Children?.GetValueOrDefault(segment) is not { } child)
            {
                break;
            }

            path.Add(child);
        }

        if (path.Count == segments.Length + 1 && path[^1].Asset is { } asset)
        {
            return FileAt(Path.Combine(_contentRoots[asset.ContentRootIndex], asset.SubPath));
        }

        for (var i = path.Count - 1; i >= 0; i--)
        {
            foreach (var pattern in path[i].Patterns ?? [])
            {
                var file = FileAt(Path.Combine([_contentRoots[pattern.ContentRootIndex], .. segments[pattern.Depth..]]));
                if (file.Exists)
                {
                    return file;
                }
            }
        }

        return new NotFoundFileInfo(subpath);
    }

    public IDirectoryContents GetDirectoryContents(string subpath) => NotFoundDirectoryContents.Singleton;

    public IChangeToken Watch(string filter) => NullChangeToken.Singleton;

    private static IFileInfo FileAt(string path) => new PhysicalFileInfo(new FileInfo(path));

    private sealed record Manifest(string[] ContentRoots, Node Root);

    private sealed record Node(Dictionary<string, Node>? Children, Asset? Asset, Pattern[]? Patterns);

    private sealed record Asset(int ContentRootIndex, string SubPath);

    private sealed record Pattern(int ContentRootIndex, int Depth);
}
