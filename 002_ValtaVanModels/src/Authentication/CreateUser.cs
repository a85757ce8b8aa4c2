/*
 * Sign-up form data the steps fill in before the account is created.
 */
namespace ValtaVan.Models.Authentication;

public class CreateUser
{
    public string? FullName { get; set; }
    public string? Username { get; set; }
    public string? Email { get; set; }
    public string? Password { get; set; }
}
