/*
 * Carries a path string together with its string content.
 */
namespace ValtaVan.UILibrary.Models;

public class WebViewMessage
{
    public string Path { get; set; }
    public string Content { get; set; }
}
