/*
 * Sign-in contract for the screens; SignInAsync reports the verified flag, the user and an error
 * message in one tuple.
 */
namespace ValtaVan.UILibrary.Authentication
{
    public interface IAuthService
    {
        Task<string> GetTokenAsync();
        Task<ValtaVanUser> GetUserAsync();
        Task<(bool IsEmailVerified, ValtaVanUser User, string ErrorMessage)> SignInAsync(string email, string password);
        void SignOut();
        Task<bool> IsSignedInAsync();
    }
}
