/*
 * Identifies a user by an optional username and an optional full name.
 */
namespace ValtaVan.Models.User;

public class UserResult
{
    public string? Username { get; set; } 
    public string? FullName { get; set; } 
}
