/*
 * Calls the follow-related server endpoints through IHttpClientHelper. Each method builds a
 * relative URL from the username, plus an offset or list id where needed, and issues a GET. The
 * read methods deserialize the returned JSON with Newtonsoft into profile stats or a string array.
 * The follow, unfollow and share calls only await the request and ignore the body.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using ValtaVan.UILibrary.Services.Interfaces;
using ValtaVan.Models.Profile;

namespace ValtaVan.UILibrary.Services
{
    public class GetStreamService : IGetStreamService
    {
        private readonly IHttpClientHelper _httpClientHelper;

        public GetStreamService(IHttpClientHelper httpClientHelper)
        {
            _httpClientHelper = httpClientHelper;
        }

        public async Task<ProfileStatsResponse> GetFollowStatsAsync(string username)
        {
            var returnString = await _httpClientHelper.GetJsonAsync("api/followstats/" + username);
            // GetJsonAsync returns an empty string on 401, and Newtonsoft deserializes empty input
            // to null, so callers can receive null here.
            return JsonConvert.DeserializeObject<ProfileStatsResponse>(returnString);
        }

        public async Task<string[]> GetFollowersAsync(string username, int offset)
        {
            // The offset goes into the path as a decimal; for example, user "sam" with offset 20
            // requests api/followers/sam/20.
            var returnString = await _httpClientHelper.GetJsonAsync($"api/followers/{username}/{offset}");
            return JsonConvert.DeserializeObject<string[]>(returnString);
        }

        public async Task<string[]> GetFollowingAsync(string username, int offset)
        {
            var returnString = await _httpClientHelper.GetJsonAsync($"api/following/{username}/{offset}");
            return JsonConvert.DeserializeObject<string[]>(returnString);
        }

        public async Task FollowUserAsync(string username)
        {
            // The body is discarded, and completing the request is the only effect.
            var _ = await _httpClientHelper.GetJsonAsync("api/follow/" + username);
        }

        public async Task ShareGroceryListAsync(string username, string listId)
        {
            // Builds api/share/{username}/{listId}; for example, "sam" and "42" give
            // api/share/sam/42.
            var _ = await _httpClientHelper.GetJsonAsync("api/share/" + username + "/" + listId);
        }

        public async Task UnfollowUserAsync(string username)
        {
            var _ = await _httpClientHelper.GetJsonAsync("api/unfollow/" + username);
        }
    }
}
