/*
 * Returns optional Android and iOS version numbers, each tagged with its platform.
 */
namespace ValtaVan.Models.Version;

public class RemoteVersionResponse
{
    public MauiVersionNumber? AndroidVersion { get; set; }
    public MauiVersionNumber? IosVersion { get; set; }
}
