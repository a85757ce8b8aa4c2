/*
 * Thin static bridge from .NET to JavaScript for a social feed client. Each method forwards its
 * arguments through IJSRuntime to a JS function with a fixed name. The feed reads get back a JSON
 * string, which Newtonsoft deserializes into model arrays. InitializeAsync passes the JS side a
 * DotNetObjectReference it can call back into, along with a username and token.
 */
using ValtaVan.Models.Feed;
using Microsoft.JSInterop;
using Newtonsoft.Json;

namespace ValtaVan.UILibrary.Adapters
{
    public static class GetStreamAdapter
    {
        public static async Task InitializeAsync<T>(IJSRuntime jsRuntime, DotNetObjectReference<T> jsRef, string username, string token) where T : class
        {
            await jsRuntime.InvokeVoidAsync("connectClient", jsRef, username, token);
        }

        public static async Task<bool> IsFollowing(IJSRuntime jsRuntime, string myUsername, string theirUsername)
        {
            return await jsRuntime.InvokeAsync<bool>("isFollowing", myUsername, theirUsername);
        }

        public static async Task<FeedItem[]> GetActivitiesFromHomeFeed(IJSRuntime jsRuntime, string myUsername, int limit, string lastId)
        {
            // Results arrive as a JSON string, not as typed objects. They are deserialized here,
            // and a JSON "null" payload yields null rather than an empty array.
            var feedObject = await jsRuntime.InvokeAsync<string>("getActivitiesFromHomeFeed", myUsername, limit, lastId);
            return JsonConvert.DeserializeObject<FeedItem[]>(feedObject);
        }

        public static async Task<FeedItem[]> GetActivitiesFromTagFeed(IJSRuntime jsRuntime, string tag, int limit, string lastId)
        {
            var feedObject = await jsRuntime.InvokeAsync<string>("getActivitiesFromTagFeed", tag, limit, lastId);
            return JsonConvert.DeserializeObject<FeedItem[]>(feedObject);
        }

        /// <summary>
        /// lastId defaults to empty and markSeen to false. Both are forwarded to the JS function
        /// unchanged.
        /// </summary>
        public static async Task<NotificationGroup[]> GetNotificationFeed(IJSRuntime jsRuntime, string myUsername, int limit, string lastId = "", bool markSeen = false)
        {
            var notificationFeedObject = await jsRuntime.InvokeAsync<string>("getActivitiesFromNotificationFeed", myUsername, limit, lastId, markSeen);
            return JsonConvert.DeserializeObject<NotificationGroup[]>(notificationFeedObject);
        }
    }
}
