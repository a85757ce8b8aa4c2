// Stand-in for ValtaVan's backend server and the GetStream feed service it writes to: log sharing, follows,
// grocery list sharing and profiles. Each of these records the notification the other user's GetStream
// client reads later.
using System.Security.Claims;
using ValtaVan.Models.Permissions;
using ValtaVan.Models.Profile;
using ValtaVan.Models.SavedRecipe;

namespace ValtaVan.Api;

/// <summary>
/// Registers the log-sharing, follow, grocery-sharing and profile routes on the authenticated
/// group, where each handler runs inside Store.Use with the store locked and the caller's data at
/// hand. Path usernames are lowercased before they are compared or looked up. Grants, follows and
/// shares live as tuple lists on Store. Store.Notify runs only when a grant or follow is actually
/// added or removed, but it runs on every grocery share call. The savegroceries handler reads its
/// JSON body before it takes the lock.
/// </summary>
public static class SocialEndpoints
{
    private const int PageSize = 100;

    public static void Map(RouteGroupBuilder api)
    {
        MapLogSharing(api);
        MapFollows(api);
        MapGrocerySharing(api);
        MapProfiles(api);
    }

    private static void MapLogSharing(RouteGroupBuilder api)
    {
        api.MapGet("logplanspermissions", (ClaimsPrincipal user, Store store) =>
            store.Use(user, data => Http.Json(Permissions(store, data.Username))));

        api.MapGet("logplanssharepermissions/{username}", (string username, ClaimsPrincipal user, Store store) => store.Use(user, data =>
        {
            username = username.ToLowerInvariant();
            if (username == data.Username || !store.Exists(username)) return Results.NotFound();

            if (!store.LogGrants.Contains((data.Username, username)))
            {
                store.LogGrants.Add((data.Username, username));
                store.Notify(username, "logpermissionsgranted", data.Username);
            }

            return Http.Json(Permissions(store, data.Username));
        }));

        api.MapGet("logplansremovepermissions/{username}", (string username, ClaimsPrincipal user, Store store) => store.Use(user, data =>
        {
            username = username.ToLowerInvariant();
            if (store.LogGrants.Remove((data.Username, username)))
            {
                store.Notify(username, "logpermissionsrevoked", data.Username);
            }

            return Http.Json(Permissions(store, data.Username));
        }));

        api.MapGet("logplansremovemypermissions/{username}", (string username, ClaimsPrincipal user, Store store) => store.Use(user, data =>
        {
            store.LogGrants.Remove((username.ToLowerInvariant(), data.Username));
            return Http.Json(Permissions(store, data.Username));
        }));

        api.MapGet("readonly/{username}/logplans/{key}", (string username, string key, ClaimsPrincipal user, Store store) => store.Use(user, data =>
        {
            username = username.ToLowerInvariant();
            if (!store.LogGrants.Contains((username, data.Username))) return Http.Fail("This user does not share their logs with you.");

            return store.DataOf(username).Logs.TryGetValue(key, out var log) ? Http.Json(log) : Results.NotFound();
        }));

        api.MapGet("readonly/{username}/loggoals", (string username, ClaimsPrincipal user, Store store) => store.Use(user, data =>
        {
            username = username.ToLowerInvariant();
            if (!store.LogGrants.Contains((username, data.Username))) return Http.Fail("This user does not share their logs with you.");

            return Http.Json(store.DataOf(username).Goals);
        }));
    }

    private static void MapFollows(RouteGroupBuilder api)
    {
        api.MapGet("follow/{username}", (string username, ClaimsPrincipal user, Store store) => store.Use(user, data =>
        {
            username = username.ToLowerInvariant();
            if (username == data.Username || !store.Exists(username)) return Results.NotFound();

            if (!store.Follows.Contains((data.Username, username)))
            {
                store.Follows.Add((data.Username, username));
                store.Notify(username, "follow", data.Username);
            }

            return Results.Ok();
        }));

        api.MapGet("unfollow/{username}", (string username, ClaimsPrincipal user, Store store) => store.Use(user, data =>
        {
            store.Follows.Remove((data.Username, username.ToLowerInvariant()));
            return Results.Ok();
        }));

        // Newest first, a page at a time.
        api.MapGet("followers/{username}/{offset:int}", (string username, int offset, ClaimsPrincipal user, Store store) => store.Use(user, _ =>
            Http.Json(store.Follows.Where(f => f.Followed == username.ToLowerInvariant()).Select(f => f.Follower)
                .Reverse().Skip(offset).Take(PageSize).ToArray())));

        api.MapGet("following/{username}/{offset:int}", (string username, int offset, ClaimsPrincipal user, Store store) => store.Use(user, _ =>
            Http.Json(store.Follows.Where(f => f.Follower == username.ToLowerInvariant()).Select(f => f.Followed)
                .Reverse().Skip(offset).Take(PageSize).ToArray())));

        api.MapGet("followstats/{username}", (string username, ClaimsPrincipal user, Store store) => store.Use(user, _ =>
        {
            username = username.ToLowerInvariant();
            return Http.Json(new ProfileStatsResponse
            {
                FolowersCount = store.Follows.Count(f => f.Followed == username),
                FollowingCount = store.Follows.Count(f => f.Follower == username)
            });
        }));
    }

    private static void MapGrocerySharing(RouteGroupBuilder api)
    {
        api.MapGet("share/{username}/{listId}", (string username, string listId, ClaimsPrincipal user, Store store) => store.Use(user, data =>
        {
            username = username.ToLowerInvariant();
            if (!data.Groceries.ContainsKey(listId) || username == data.Username || !store.Exists(username)) return Results.NotFound();

            if (!store.GroceryShares.Contains((data.Username, username, listId)))
            {
                store.GroceryShares.Add((data.Username, username, listId));
            }

            store.Notify(username, "sharegrocery", data.Username, listId);
            return Results.Ok();
        }));

        // Copies a list shared with me into my lists, under its own id (the app stores it under that id).
        api.MapPost("savegroceries", async (HttpRequest request, ClaimsPrincipal user, Store store) =>
        {
            var body = await request.ReadJsonAsync<SavedGroceryRequest>();
            var sharer = body?.Username?.ToLowerInvariant();
            if (body?.Id == null || sharer == null) return Http.Fail("The request could not be read.");

            return store.Use(user, data =>
            {
                if (!store.GroceryShares.Contains((sharer, data.Username, body.Id))
                    || store.Data.GetValueOrDefault(sharer)?.Groceries.GetValueOrDefault(body.Id) is not { } list)
                {
                    return Results.NotFound();
                }

                var copy = Http.Clone(list);
                data.Groceries[copy.Id] = copy;
                data.Timestamps.GroceriesTimestamp = SyncEndpoints.Stamp(body.Timestamp);
                return Http.Json(copy);
            });
        });
    }

    // A user's own recipes and templates; saved ones stay out.
    private static void MapProfiles(RouteGroupBuilder api)
    {
        api.MapGet("profile/{username}", (string username, ClaimsPrincipal user, Store store) => store.Use(user, _ =>
        {
            username = username.ToLowerInvariant();
            if (!store.Exists(username)) return Results.NotFound();

            var profile = store.DataOf(username);
            return Http.Json(new ProfileResponse
            {
                RecipeOverviewItems = profile.Recipes.Values.Where(r => !r.IsFavorited).OrderByDescending(r => r.PublishDate).Select(r => r.ToOverviewItem()).ToArray(),
                PlanOverviewItems = profile.Plans.Values.Where(p => !p.IsFavorited).OrderByDescending(p => p.PublishDate).Select(p => p.ToOverviewItem()).ToArray()
            });
        }));

        api.MapGet("profile/{username}/recipe/{id}", (string username, string id, ClaimsPrincipal user, Store store) => store.Use(user, _ =>
        {
            if (store.Data.GetValueOrDefault(username.ToLowerInvariant())?.Recipes.GetValueOrDefault(id) is not { } recipe) return Results.NotFound();

            var detail = recipe.ToDetailItem();
            detail.NoImageExists = !store.Images.ContainsKey(id);
            return Http.Json(detail);
        }));

        api.MapGet("profile/{username}/plan/{id}", (string username, string id, ClaimsPrincipal user, Store store) => store.Use(user, _ =>
            store.Data.GetValueOrDefault(username.ToLowerInvariant())?.Plans.GetValueOrDefault(id) is { } plan
                ? Http.Json(plan.ToDetailItem())
                : Results.NotFound()));
    }

    private static LogPermissions Permissions(Store store, string username)
    {
        return new LogPermissions
        {
            GrantedPermissions = store.LogGrants.Where(g => g.Owner == username).Select(g => store.ToUserResult(g.Viewer)).ToArray(),
            SelfPermissions = store.LogGrants.Where(g => g.Viewer == username).Select(g => store.ToUserResult(g.Owner)).ToArray()
        };
    }
}
