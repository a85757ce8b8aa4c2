/*
 * Carries the signed-in user's profile and token. Its strings start empty rather than null, so the
 * Claim constructor, which rejects null values, accepts them.
 */
namespace ValtaVan.UILibrary.Authentication
{
    public class ValtaVanUser
    {
        public string Username { get; set; } = string.Empty;
        public string FullName { get; set; } = string.Empty;
        public string StreamToken { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        public bool IsPremium { get; set; }
    }
}
