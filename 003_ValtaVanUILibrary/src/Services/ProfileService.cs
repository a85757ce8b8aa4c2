/*
 * Caches profile responses per username in front of IValtaVanService, so each name is fetched only
 * on its first request.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ValtaVan.Models.Profile;
using ValtaVan.UILibrary.Services.Interfaces;

namespace ValtaVan.UILibrary.Services

{
    public class ProfileService : IProfileService
    {
        private readonly IValtaVanService _valtaVanService;
        private IDictionary<string, ProfileResponse> _profiles = new Dictionary<string, ProfileResponse>();

        public ProfileService(IValtaVanService valtaVanService)
        {
            _valtaVanService = valtaVanService;
        }

        public async Task<ProfileResponse> GetAsync(string username)
        {
            if (_profiles.TryGetValue(username, out var profile))
            {
                return profile;
            }

            // Whatever the fetch returns, null included, is stored, so later calls for that
            // username never fetch again; nothing ever evicts entries.
            _profiles[username] = await _valtaVanService.GetProfileInfoAsync(username);
            return _profiles[username];
        }
    }
}
