/*
 * One UserResult by username, a read-only list by prefix, and a refresh call.
 */
using ValtaVan.Models.User;

namespace ValtaVan.UILibrary.Services.Interfaces;

public interface IGlobalUsersService
{
    Task<UserResult> GetUserAsync(string username);
    Task<IReadOnlyList<UserResult>> GetUsersStartWithAsync(string str);
    Task MakeSureUsersUpToDateAsync();
}
