/*
 * Builds a user object from a claims collection, taking the first claim of each type.
 */
using ValtaVan.UILibrary.Authentication;
using System.Security.Claims;
using System.Linq;
using System.Collections.Generic;

namespace ValtaVan.UILibrary.Extensions
{
    public static class ClaimsExtensions
    {
        public static ValtaVanUser ToUser(this IEnumerable<Claim> claims)
        {
            // Missing username, name, stream token or email claims become empty strings, and
            // username, name and email are lowercased. A missing isPremium claim reads as false,
            // while any other value than true or false makes bool.Parse throw FormatException.
            return new ValtaVanUser
            {
                Username = claims.FirstOrDefault(c => c.Type == "username")?.Value.ToLower() ?? string.Empty,
                FullName = claims.FirstOrDefault(c => c.Type == "name")?.Value.ToLower() ?? string.Empty,
                StreamToken = claims.FirstOrDefault(c => c.Type == "streamToken")?.Value ?? string.Empty,
                IsPremium = bool.Parse(claims.FirstOrDefault(c => c.Type == "isPremium")?.Value ?? "false"),
                Email = claims.FirstOrDefault(c => c.Type == "email")?.Value.ToLower() ?? string.Empty
            };
        }
    }
}
