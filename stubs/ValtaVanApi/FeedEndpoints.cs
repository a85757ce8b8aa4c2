// Stand-in for the GetStream feed service: the reads that the app's `getstream` browser client makes with a
// user token (the ID token's streamToken claim), answered from the activities and notifications the Store
// records. Feeds: "timeline:<me>" (recipes of those I follow), "user:<me>", "tag:<tag>" (any valid token) and
// the aggregated "notification:<me>"; the follows of my timeline. Realtime notifications: FayeEndpoints.cs.
using System.IdentityModel.Tokens.Jwt;
using System.Text;
using Microsoft.IdentityModel.Tokens;

namespace ValtaVan.Api;

// The feed service's settings ("Feed" in appsettings.json) and its user tokens.
public class FeedService
{
    public const string CorsPolicy = "Feed";

    private readonly TokenValidationParameters _validation;
    private readonly Store _store;

    public FeedService(IConfiguration config, Store store)
    {
        ApiKey = config["Feed:ApiKey"]!;
        AppId = config["Feed:AppId"]!;
        _store = store;
        _validation = new TokenValidationParameters
        {
            ValidateIssuer = false,
            ValidateAudience = false,
            RequireExpirationTime = false,
            IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(config["Feed:Secret"]!)),
        };
    }

    public string ApiKey { get; }
    public string AppId { get; }

    // The user a token was signed for, or null when it is not a valid user token of an existing account.
    public string? UserOf(string? token)
    {
        if (string.IsNullOrEmpty(token)) return null;

        try
        {
            var handler = new JwtSecurityTokenHandler { MapInboundClaims = false };
            var user = handler.ValidateToken(token, _validation, out _).FindFirst("user_id")?.Value;
            return _store.IsActive(user) ? user : null;
        }
        catch (Exception e) when (e is SecurityTokenException or ArgumentException)
        {
            return null;
        }
    }

    public static string Time(DateTime time)
    {
        return time.ToString("yyyy-MM-ddTHH:mm:ss.ffffff");
    }

    public static object Activity(FeedActivity a, string? origin)
    {
        return new
        {
            id = a.Id, actor = a.Actor, verb = a.Verb, @object = a.Object, foreign_id = a.ForeignId, time = Time(a.Time),
            target = (string?)null, origin, calories = a.Calories, protein = a.Protein, carbs = a.Carbs, fat = a.Fat
        };
    }

    public static object Activity(Notification n)
    {
        return new
        {
            id = n.Id, actor = n.Actor, verb = n.Verb, @object = n.Object, foreign_id = n.ForeignId ?? "",
            time = Time(n.Time), target = (string?)null, origin = (string?)null, group = n.Id
        };
    }
}

public static class FeedEndpoints
{
    private const int DefaultLimit = 25;
    private const int MaxLimit = 100;

    public static void Map(WebApplication app)
    {
        var feed = app.MapGroup("api/v1.0").RequireCors(FeedService.CorsPolicy);
        feed.MapGet("feed/{group}/{id}", ReadFeed);
        // Stream's enrich endpoint replaces actor and object references with the stored user and
        // collection data. This stub answers it with the same plain page as the route above, so
        // actor and object stay the strings that were recorded.
        feed.MapGet("enrich/feed/{group}/{id}", ReadFeed);
        feed.MapGet("feed/{group}/{id}/following", Following);
    }

    private static IResult ReadFeed(string group, string id, HttpContext context, Store store, FeedService feeds)
    {
        var (me, error) = Authenticate(context, feeds);
        if (error != null) return error;
        if (group != "tag" && id != me) return Error(403, "NotAllowedException", $"You may not read the feed {group}:{id}.");

        var query = context.Request.Query;
        lock (store)
        {
            switch (group)
            {
                case "timeline":
                    return FlatPage(store.Timeline(id), "user:", query);
                case "user":
                case "tag":
                    return FlatPage(store.Feeds.GetValueOrDefault($"{group}:{id}") ?? [], null, query);
                case "notification":
                    return NotificationPage(store.Notifications.GetValueOrDefault(id) ?? [], query);
                default:
                    return Error(404, "DoesNotExistException", $"The feed group {group} does not exist.");
            }
        }
    }

    // Does my timeline follow these feeds? Only "user:<name>" feeds are followed.
    private static IResult Following(string group, string id, HttpContext context, Store store, FeedService feeds)
    {
        var (me, error) = Authenticate(context, feeds);
        if (error != null) return error;
        if (group != "timeline" || id != me) return Error(403, "NotAllowedException", $"You may not read the follows of {group}:{id}.");

        var filter = context.Request.Query["filter"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        lock (store)
        {
            var results = store.Follows.Where(f => f.Follower == me).Select(f => "user:" + f.Followed)
                .Where(target => filter.Length == 0 || filter.Contains(target))
                .Skip(Offset(context.Request.Query)).Take(Limit(context.Request.Query))
                .Select(target => new { feed_id = "timeline:" + me, target_id = target });
            return Http.Json(new { results, duration = "0.1ms" });
        }
    }

    // Newest first; id_lt / id_lte / id_gt / id_gte compare the ordered ids, then offset and limit.
    private static IResult FlatPage(IEnumerable<FeedActivity> activities, string? originPrefix, IQueryCollection query)
    {
        var page = Page(activities.Distinct(), a => a.Id, query);
        var results = page.Select(a => FeedService.Activity(a, originPrefix == null ? null : originPrefix + a.Actor)).ToArray();
        return Http.Json(new { results, next = Next(page.Count, page.LastOrDefault()?.Id, query), duration = "0.1ms" });
    }

    // One group per notification. The answer shows each group as it was before mark_seen (true, or a list of
    // group ids) marks it seen.
    private static IResult NotificationPage(List<Notification> notifications, IQueryCollection query)
    {
        var page = Page(notifications, n => n.Id, query);
        var results = page.Select(n => new
        {
            id = n.Id, group = $"{n.Verb}_{n.Id}", verb = n.Verb, activity_count = 1, actor_count = 1,
            is_seen = n.IsSeen, is_read = false, created_at = FeedService.Time(n.Time), updated_at = FeedService.Time(n.Time),
            activities = new[] { FeedService.Activity(n) }
        }).ToArray();
        var unseen = notifications.Count(n => !n.IsSeen);

        var markSeen = query["mark_seen"].ToString();
        var ids = markSeen.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        foreach (var notification in notifications.Where(n => markSeen == "true" || ids.Contains(n.Id)))
        {
            notification.IsSeen = true;
        }

        return Http.Json(new { results, next = Next(page.Count, page.LastOrDefault()?.Id, query), unseen, unread = notifications.Count, duration = "0.1ms" });
    }

    private static List<T> Page<T>(IEnumerable<T> items, Func<T, string> id, IQueryCollection query)
    {
        var ordered = items.OrderByDescending(id, StringComparer.Ordinal).AsEnumerable();
        foreach (var (key, keep) in new (string, Func<int, bool>)[] { ("id_lt", c => c < 0), ("id_lte", c => c <= 0), ("id_gt", c => c > 0), ("id_gte", c => c >= 0) })
        {
            var bound = query[key].ToString();
            if (bound != "")
            {
                ordered = ordered.Where(item => keep(string.CompareOrdinal(id(item), bound)));
            }
        }

        return ordered.Skip(Offset(query)).Take(Limit(query)).ToList();
    }

    private static string Next(int count, string? lastId, IQueryCollection query)
    {
        return lastId == null || count < Limit(query) ? "" : $"?limit={Limit(query)}&id_lt={lastId}";
    }

    private static int Limit(IQueryCollection query)
    {
        return int.TryParse(query["limit"], out var limit) && limit > 0 ? Math.Min(limit, MaxLimit) : DefaultLimit;
    }

    private static int Offset(IQueryCollection query)
    {
        return int.TryParse(query["offset"], out var offset) && offset > 0 ? offset : 0;
    }

    // The client sends its API key in the query and its user token as "Authorization" with "stream-auth-type: jwt".
    private static (string? me, IResult? error) Authenticate(HttpContext context, FeedService feeds)
    {
        var request = context.Request;
        if (request.Query["api_key"] != feeds.ApiKey) return (null, Error(401, "AuthenticationFailedException", "Unknown API key."));
        if (request.Headers["stream-auth-type"] != "jwt") return (null, Error(401, "AuthenticationFailedException", "Send a user token (stream-auth-type: jwt)."));

        var me = feeds.UserOf(request.Headers.Authorization.ToString());
        return me == null ? (null, Error(401, "AuthenticationFailedException", "The token is not valid.")) : (me, null);
    }

    private static IResult Error(int status, string exception, string detail)
    {
        // Every answer of this stub, errors included, reports the same fixed duration text,
        // whereas Stream reports the time it actually spent on the request.
        return Http.Json(new { code = status, detail, duration = "0.1ms", exception, status_code = status }, status);
    }
}
