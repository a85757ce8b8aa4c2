/*
 * Two flags for a session request: whether the client is mobile and whether billing is monthly.
 */
namespace ValtaVan.Models.Subscription;

public class SessionRequest
{
    public bool IsMobile { get; set; }
    public bool IsMonthly { get; set; }
}
