// Stand-in for the Firebase.Auth package (sign-in service client); not the real library.
namespace Firebase.Auth.Requests;

public class RefreshTokenRequest
{
    public string? GrantType { get; set; }

    public string? RefreshToken { get; set; }
}

public class RefreshTokenResponse
{
    public string? IdToken { get; set; }

    public string? RefreshToken { get; set; }

    public int ExpiresIn { get; set; }
}

/// <summary>Trades a refresh token for a new ID token; a refused token throws FirebaseAuthHttpException.</summary>
public class RefreshToken
{
    private readonly IdentityClient _identity;

    public RefreshToken(FirebaseAuthConfig config)
    {
        _identity = new IdentityClient(config);
    }

    public Task<RefreshTokenResponse> ExecuteAsync(RefreshTokenRequest request) =>
        _identity.PostAsync<RefreshTokenResponse>("identity/token", request, knownReasons: false);
}
