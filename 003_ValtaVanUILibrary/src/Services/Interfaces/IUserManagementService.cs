/*
 * Declares create, resend-verification, update, username check, password reset, list and delete
 * calls. Update and delete take no arguments, and UsernameExists returns a string, not a bool.
 */
using ValtaVan.Models.Authentication;
using ValtaVan.Models.User;

namespace ValtaVan.UILibrary.Services.Interfaces;

public interface IUserManagementService
{
    Task<string> CreateUserAsync(CreateUser user);
    Task ResendVerificationLink(VerificationRequest request);
    Task<bool> UpdateUserAsync();
    Task<string> UsernameExists(string username);
    Task<string> SendPasswordResetLink(ForgotPasswordRequest request);
    Task<IReadOnlyList<UserResult>> GetUsersAsync();
    Task DeleteUserAsync();
}
