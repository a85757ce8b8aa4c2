/*
 * Holds two user lists, granted permissions and self permissions, each defaulting to an empty
 * array.
 */
using ValtaVan.Models.User;

namespace ValtaVan.Models.Permissions;

public class LogPermissions
{
    public IReadOnlyList<UserResult> GrantedPermissions { get; set; } = Array.Empty<UserResult>();
    public IReadOnlyList<UserResult> SelfPermissions { get; set; } = Array.Empty<UserResult>();
}
