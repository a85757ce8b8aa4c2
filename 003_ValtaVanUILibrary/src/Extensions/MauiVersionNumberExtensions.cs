/*
 * Checks whether an iOS or Android version is at least major.minor; any other platform returns
 * false. For example, 2.3 passes 2.1 and 1.9, while 2.0 fails 2.1.
 */
using ValtaVan.Models.Version;

namespace ValtaVan.UILibrary.Extensions
{
    public static class MauiVersionNumberExtensions
    {
        public static bool IsGreaterThanOrEqualTo(this MauiVersionNumber version, int major, int minor)
        {
            if (version.PlatformType != PlatformType.iOS && version.PlatformType != PlatformType.Android)
                return false;

            if (version.Major > major)
                return true;

            if (version.Major == major && version.Minor >= minor)
                return true;

            return false;
        }
    }
}
