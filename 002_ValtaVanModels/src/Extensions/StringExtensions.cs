using System.Collections.Concurrent;

namespace ValtaVan.Models.Extensions;

public static class StringExtensions
{
    private static readonly ConcurrentDictionary<string, long> Versions = new();

    // Address of the image store; the app sets it from its settings.
    public static string ImageStoreUrl { get; set; } = "https://imagestore.example/imageuploads";

    // Image of a username or a recipe id.
    public static string ToImageUrl(this string id)
    {
        var url = $"{ImageStoreUrl.TrimEnd('/')}/{id}.jpg";
        return Versions.TryGetValue(id, out var version) ? $"{url}?v={version}" : url;
    }

    // After an upload, the next ToImageUrl of this id asks for the new image instead of a cached one.
    public static void RenewCache(this string id)
    {
        Versions[id] = DateTime.UtcNow.Ticks;
    }
}
