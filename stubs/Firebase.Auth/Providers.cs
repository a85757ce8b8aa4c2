// Stand-in for the Firebase.Auth package (sign-in service client); not the real library.
namespace Firebase.Auth.Providers;

public abstract class FirebaseAuthProvider
{
}

/// <summary>Sign-in with email and password, the only provider the stand-in serves.</summary>
public class EmailProvider : FirebaseAuthProvider
{
}
