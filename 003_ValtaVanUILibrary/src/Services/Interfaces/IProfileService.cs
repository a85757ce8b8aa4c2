/*
 * One asynchronous lookup returning a ProfileResponse for a username.
 */
using ValtaVan.Models.Profile;

namespace ValtaVan.UILibrary.Services.Interfaces;

public interface IProfileService
{
    Task<ProfileResponse> GetAsync(string username);
}
