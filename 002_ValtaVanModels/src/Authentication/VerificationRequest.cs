/*
 * Request body carrying the email a verification message is for.
 */
namespace ValtaVan.Models.Authentication;

public class VerificationRequest
{
    public string? Email { get; set; }
}
