/*
 * Returns an optional session URL string.
 */
namespace ValtaVan.Models.Subscription;

public class SessionResponse
{
    public string? SessionUrl { get; set; }
}
