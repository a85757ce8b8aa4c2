/*
 * Major and minor version numbers, tagged with the platform they apply to.
 */
namespace ValtaVan.Models.Version;

public class MauiVersionNumber
{
    public int Major { get; set; }
    public int Minor { get; set; }

    public PlatformType PlatformType { get; set; }
}
