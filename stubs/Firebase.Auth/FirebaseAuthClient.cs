// Stand-in for the Firebase.Auth package (sign-in service client); not the real library.
namespace Firebase.Auth;

public class FirebaseAuthClient
{
    private readonly IdentityClient _identity;

    public FirebaseAuthClient(FirebaseAuthConfig config)
    {
        _identity = new IdentityClient(config);
    }

    /// <summary>The signed-in user, or null when signed out.</summary>
    public User? User { get; private set; }

    public async Task<UserCredential> SignInWithEmailAndPasswordAsync(string email, string password)
    {
        var result = await _identity
            .PostAsync<SignInResponse>("identity/signin", new { email, password }, knownReasons: true)
            .ConfigureAwait(false);

        // This stub fills only email verification and the tokens; the library's user info also
        // carries uid, email and display name.
        User = new User(
            new UserInfo { IsEmailVerified = result.EmailVerified },
            new FirebaseCredential
            {
                IdToken = result.IdToken, RefreshToken = result.RefreshToken, ExpiresIn = result.ExpiresIn
            });

        return new UserCredential(User);
    }

    public void SignOut()
    {
        User = null;
    }

    private sealed class SignInResponse
    {
        public string? IdToken { get; set; }

        public string? RefreshToken { get; set; }

        public int ExpiresIn { get; set; }

        public bool EmailVerified { get; set; }
    }
}
