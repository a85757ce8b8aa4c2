// Stand-in for the Firebase.Auth package (sign-in service client); not the real library.
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace Firebase.Auth;

/// <summary>Posts JSON to the identity endpoints found at <see cref="FirebaseAuthConfig.AuthDomain"/>.</summary>
internal sealed class IdentityClient
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// This stub maps only these codes; the library knows more, such as EMAIL_EXISTS and
    /// WEAK_PASSWORD, which here end as FirebaseAuthHttpException with Undefined.
    /// </summary>
    private static readonly Dictionary<string, AuthErrorReason> Reasons = new()
    {
        ["MISSING_EMAIL"] = AuthErrorReason.MissingEmail,
        ["MISSING_PASSWORD"] = AuthErrorReason.MissingPassword,
        ["INVALID_EMAIL"] = AuthErrorReason.InvalidEmailAddress,
        ["EMAIL_NOT_FOUND"] = AuthErrorReason.UnknownEmailAddress,
        ["INVALID_PASSWORD"] = AuthErrorReason.WrongPassword,
        ["USER_DISABLED"] = AuthErrorReason.UserDisabled,
        ["USER_NOT_FOUND"] = AuthErrorReason.UserNotFound,
        ["TOO_MANY_ATTEMPTS_TRY_LATER"] = AuthErrorReason.TooManyAttemptsTryLater
    };

    private readonly HttpClient _http = new();

    public IdentityClient(FirebaseAuthConfig config)
    {
        // The library sends requests to Firebase's identity endpoints; this stub posts relative
        // paths to AuthDomain, and sets no base address when it is not absolute.
        if (Uri.TryCreate(config.AuthDomain, UriKind.Absolute, out var address))
        {
            _http.BaseAddress = address;
        }
    }

    /// <summary>Returns the 200 answer; a 400 with a known code throws FirebaseAuthException when
    /// <paramref name="knownReasons"/> is set, anything else throws FirebaseAuthHttpException.</summary>
    public async Task<T> PostAsync<T>(string path, object body, bool knownReasons)
    {
        HttpResponseMessage response;
        string text;
        try
        {
            response = await _http.PostAsJsonAsync(path, body, Json).ConfigureAwait(false);
            text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or InvalidOperationException)
        {
            throw new FirebaseAuthHttpException($"{path}: {ex.Message}", ex);
        }

        if (response.IsSuccessStatusCode)
        {
            return JsonSerializer.Deserialize<T>(text, Json)!;
        }

        var code = response.StatusCode == HttpStatusCode.BadRequest ? ErrorCode(text) : null;
        if (knownReasons && code != null && Reasons.TryGetValue(code, out var reason))
        {
            throw new FirebaseAuthException(reason, code);
        }

        throw new FirebaseAuthHttpException($"{path}: {(int)response.StatusCode} {code ?? text}");
    }

    private static string? ErrorCode(string text)
    {
        try
        {
            using var doc = JsonDocument.Parse(text);
            return doc.RootElement.GetProperty("error").GetProperty("message").GetString();
        }
        catch (Exception ex) when (ex is JsonException or KeyNotFoundException or InvalidOperationException)
        {
            return null;
        }
    }
}
