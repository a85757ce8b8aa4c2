/*
 * Request body carrying the email for a forgotten-password request.
 */
namespace ValtaVan.Models.Authentication;

public class ForgotPasswordRequest
{
    public string? Email { get; set; }
}
