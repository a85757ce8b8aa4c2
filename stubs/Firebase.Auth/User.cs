// Stand-in for the Firebase.Auth package (sign-in service client); not the real library.
namespace Firebase.Auth;

public class UserCredential
{
    public UserCredential(User user)
    {
        User = user;
    }

    public User User { get; }
}

public class User
{
    public User(UserInfo info, FirebaseCredential credential)
    {
        Info = info;
        Credential = credential;
    }

    public UserInfo Info { get; }

    public FirebaseCredential Credential { get; }
}

public class UserInfo
{
    public bool IsEmailVerified { get; set; }
}
