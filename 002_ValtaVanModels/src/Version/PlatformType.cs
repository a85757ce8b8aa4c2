/*
 * Mobile platform the app runs on, Android or iOS.
 */
namespace ValtaVan.Models.Version;

public enum PlatformType
{
    Android,
    iOS,
}
