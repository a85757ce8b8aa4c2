// Stand-in for the Firebase.Auth package (sign-in service client); not the real library.
namespace Firebase.Auth;

public class FirebaseCredential
{
    public string? IdToken { get; set; }

    public string? RefreshToken { get; set; }

    /// <summary>Lifetime of <see cref="IdToken"/> in seconds, counted from <see cref="Created"/>.</summary>
    public int ExpiresIn { get; set; }

    /// <summary>When the credential was issued; kept when the credential is serialized.</summary>
    public DateTime Created { get; set; } = DateTime.UtcNow;

    /// <summary>True from ten seconds before the token runs out.</summary>
    public bool IsExpired() => DateTime.UtcNow > Created.ToUniversalTime().AddSeconds(ExpiresIn - 10);
}
