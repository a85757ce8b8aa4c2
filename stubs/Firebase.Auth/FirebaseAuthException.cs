// Stand-in for the Firebase.Auth package (sign-in service client); not the real library.
namespace Firebase.Auth;

public enum AuthErrorReason
{
    Undefined,
    InvalidEmailAddress,
    MissingEmail,
    MissingPassword,
    WrongPassword,
    TooManyAttemptsTryLater,
    UnknownEmailAddress,
    UserDisabled,
    UserNotFound
}

/// <summary>The sign-in service refused the request for a known reason.</summary>
public class FirebaseAuthException : Exception
{
    public FirebaseAuthException(AuthErrorReason reason, string message, Exception? inner = null)
        : base(message, inner)
    {
        Reason = reason;
    }

    public AuthErrorReason Reason { get; }
}

/// <summary>The sign-in service could not be reached, or answered with an unexpected status.</summary>
public class FirebaseAuthHttpException : FirebaseAuthException
{
    public FirebaseAuthHttpException(string message, Exception? inner = null)
        : base(AuthErrorReason.Undefined, message, inner)
    {
    }
}
