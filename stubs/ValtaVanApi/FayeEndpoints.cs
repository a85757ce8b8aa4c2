// Stand-in for the GetStream feed service's realtime part: the Bayeux (Faye) endpoint that the `getstream`
// client's subscribe() talks to, over HTTP long-polling (JSON POST; the browser's cross-origin variant posts
// "message=<json>") and callback-polling (JSONP GET). A client may subscribe only to its own notification
// feed's channel, "/site-<appId>-feed-notification<user>", signing the subscription with its user token in
// ext; each new notification is delivered there as { new: [activity], deleted: [], feed, app_id, ... }.
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ValtaVan.Api;

public partial class FayeHub
{
    private const int HoldSeconds = 25;
    /// <summary>
    /// Only the polling transports are offered, where a Faye server also offers websocket and
    /// eventsource, so clients here always poll.
    /// </summary>
    private static readonly string[] ConnectionTypes = ["long-polling", "cross-origin-long-polling", "callback-polling"];

    private readonly Dictionary<string, FayeClient> _clients = new();
    private readonly FeedService _feeds;

    public FayeHub(FeedService feeds, Store store)
    {
        _feeds = feeds;
        store.Notified += (username, notification) => Publish(NotificationChannel(username), new
        {
            deleted = Array.Empty<string>(), deleted_foreign_ids = Array.Empty<string>(), @new = new[] { FeedService.Activity(notification) },
            feed = "notification:" + username, app_id = feeds.AppId, published_at = FeedService.Time(DateTime.UtcNow)
        });
    }

    private class FayeClient
    {
        public HashSet<string> Channels { get; } = new();
        public List<JObject> Queue { get; } = new();
        public TaskCompletionSource? Waiter { get; set; }
        public DateTime LastSeen { get; set; } = DateTime.UtcNow;
    }

    private static JObject Advice => new() { ["reconnect"] = "retry", ["interval"] = 0, ["timeout"] = HoldSeconds * 1000 };

    public string NotificationChannel(string username)
    {
        return $"/site-{_feeds.AppId}-feed-notification{username}";
    }

    public void Publish(string channel, object data)
    {
        var message = new JObject { ["channel"] = channel, ["data"] = JToken.FromObject(data, JsonSerializer.Create(Http.Settings)) };
        lock (_clients)
        {
            foreach (var client in _clients.Values.Where(c => c.Channels.Contains(channel)))
            {
                client.Queue.Add((JObject)message.DeepClone());
                client.Waiter?.TrySetResult();
            }
        }
    }

    // Answers one batch of Bayeux messages. A batch that is only a /meta/connect is held until something is
    // delivered or HoldSeconds pass.
    public async Task<JArray> ProcessAsync(JArray messages, CancellationToken aborted)
    {
        var replies = new JArray();
        FayeClient? connecting = null;
        JObject? connectReply = null;
        foreach (var message in messages.OfType<JObject>())
        {
            var channel = (string?)message["channel"] ?? "";
            var clientId = (string?)message["clientId"];
            var reply = new JObject { ["channel"] = channel, ["successful"] = false, ["id"] = message["id"] };
            var client = Find(clientId);
            if (clientId != null) reply["clientId"] = clientId;

            if (channel == "/meta/handshake")
            {
                reply["successful"] = true;
                reply["version"] = "1.0";
                reply["supportedConnectionTypes"] = new JArray(ConnectionTypes.Cast<object>().ToArray());
                reply["clientId"] = Handshake();
                reply["advice"] = Advice;
            }
            else if (client == null)
            {
                reply["error"] = $"401:{clientId}:Unknown client";
                reply["advice"] = new JObject { ["reconnect"] = "handshake", ["interval"] = 0 };
            }
            else if (channel == "/meta/connect")
            {
                reply["successful"] = true;
                reply["advice"] = Advice;
                connecting = client;
                connectReply = reply;
                continue;
            }
            else if (channel is "/meta/subscribe" or "/meta/unsubscribe")
            {
                var subscriptions = message["subscription"] is JArray list ? list.Select(s => (string?)s ?? "").ToArray() : [(string?)message["subscription"] ?? ""];
                reply["subscription"] = message["subscription"];
                var refused = channel == "/meta/subscribe" ? subscriptions.FirstOrDefault(s => !MaySubscribe(s, message["ext"] as JObject)) : null;
                if (refused != null)
                {
                    reply["error"] = $"403:{refused}:Forbidden channel";
                }
                else
                {
                    lock (_clients)
                    {
                        foreach (var subscription in subscriptions)
                        {
                            if (channel == "/meta/subscribe") client.Channels.Add(subscription);
                            else client.Channels.Remove(subscription);
                        }
                    }

                    reply["successful"] = true;
                }
            }
            else if (channel == "/meta/disconnect")
            {
                lock (_clients)
                {
                    _clients.Remove(clientId!);
                    client.Waiter?.TrySetResult();
                }

                reply["successful"] = true;
            }
            else
            {
                reply["error"] = $"403:{channel}:Publishing is not allowed";
            }

            replies.Add(reply);
        }

        if (connecting != null)
        {
            await WaitAsync(connecting, hold: replies.Count == 0, aborted);
            lock (_clients)
            {
                var delivered = connecting.Queue.ToArray();
                connecting.Queue.Clear();
                connecting.LastSeen = DateTime.UtcNow;
                replies = new JArray(delivered.Concat(replies).Append(connectReply!));
            }
        }

        return replies;
    }

    private FayeClient? Find(string? clientId)
    {
        lock (_clients)
        {
            if (clientId == null || !_clients.TryGetValue(clientId, out var client)) return null;

            client.LastSeen = DateTime.UtcNow;
            return client;
        }
    }

    private string Handshake()
    {
        var clientId = Guid.NewGuid().ToString("N");
        lock (_clients)
        {
            // Forgets the clients that stopped polling.
            var gone = DateTime.UtcNow.AddSeconds(-2 * HoldSeconds - 30);
            foreach (var id in _clients.Where(c => c.Value.Waiter == null && c.Value.LastSeen < gone).Select(c => c.Key).ToArray())
            {
                _clients.Remove(id);
            }

            _clients[clientId] = new FayeClient();
        }

        return clientId;
    }

    private async Task WaitAsync(FayeClient client, bool hold, CancellationToken aborted)
    {
        TaskCompletionSource waiter;
        lock (_clients)
        {
            // A newer connect of the same client answers the older one.
            client.Waiter?.TrySetResult();
            if (!hold || client.Queue.Count > 0) return;

            client.Waiter = waiter = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        try
        {
            await waiter.Task.WaitAsync(TimeSpan.FromSeconds(HoldSeconds), aborted);
        }
        catch (Exception e) when (e is TimeoutException or OperationCanceledException)
        {
        }
        finally
        {
            lock (_clients)
            {
                if (client.Waiter == waiter) client.Waiter = null;
            }
        }
    }

    // The client puts { user_id: "<channel without '/'>", api_key, signature: <user token> } in ext.
    private bool MaySubscribe(string channel, JObject? ext)
    {
        if ((string?)ext?["api_key"] != _feeds.ApiKey) return false;

        var user = _feeds.UserOf((string?)ext?["signature"]);
        return user != null && channel == NotificationChannel(user);
    }

    [GeneratedRegex(@"^[\w\.\$]+$")]
    public static partial Regex CallbackName();
}

public static class FayeEndpoints
{
    public static void Map(WebApplication app)
    {
        app.MapPost("faye", async (HttpRequest request, FayeHub hub) =>
        {
            using var reader = new StreamReader(request.Body);
            var body = await reader.ReadToEndAsync();
            if (body.StartsWith("message=")) body = Uri.UnescapeDataString(body["message=".Length..].Replace('+', ' '));

            var messages = Parse(body);
            if (messages == null) return Results.BadRequest();

            var replies = await hub.ProcessAsync(messages, request.HttpContext.RequestAborted);
            return Results.Text(replies.ToString(Formatting.None), "application/json");
        }).RequireCors(FeedService.CorsPolicy);

        app.MapGet("faye", async (HttpRequest request, FayeHub hub) =>
        {
            var messages = Parse(request.Query["message"].ToString());
            var callback = request.Query["jsonp"].ToString();
            if (messages == null || !FayeHub.CallbackName().IsMatch(callback)) return Results.BadRequest();

            var replies = await hub.ProcessAsync(messages, request.HttpContext.RequestAborted);
            return Results.Text($"/**/{callback}({replies.ToString(Formatting.None)});", "text/javascript");
        });
    }

    private static JArray? Parse(string json)
    {
        try
        {
            return JToken.Parse(json) switch { JArray list => list, JObject one => new JArray(one), _ => null };
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
