// Stand-in for the Firebase.Auth package (sign-in service client); not the real library.
using Firebase.Auth.Providers;

namespace Firebase.Auth;

public class FirebaseAuthConfig
{
    public string? ApiKey { get; set; }

    /// <summary>Base address of the sign-in service, e.g. http://127.0.0.1:5080/.</summary>
    public string? AuthDomain { get; set; }

    public FirebaseAuthProvider[] Providers { get; set; } = [];
}
