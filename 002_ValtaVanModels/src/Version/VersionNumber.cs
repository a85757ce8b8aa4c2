/*
 * A plain pair of major and minor version numbers, with no platform attached.
 */
namespace ValtaVan.Models.Version;

public class VersionNumber
{
    public int Major { get; set; }
    public int Minor { get; set; }
}
