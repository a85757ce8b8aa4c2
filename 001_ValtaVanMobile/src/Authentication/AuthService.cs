/*
 * Manages the signed-in session against Firebase email/password auth. It keeps one MobileAuthInfo
 * in memory and a JSON copy of it in SecureStorage under "macro_auth". SignInAsync builds that
 * record from the ID token's claims, GetTokenAsync refreshes its credential when it has expired
 * and rewrites storage, and SignOut clears both copies. GetMobileAuthInfoAsync reloads the record
 * from storage when memory is empty, so GetTokenAsync and GetUserAsync work after a restart
 * without a new sign-in.
 */
using Firebase.Auth;
using Firebase.Auth.Requests;
using ValtaVan.Mobile.LocalDatabase;
using ValtaVan.UILibrary.Authentication;
using ValtaVan.UILibrary.Extensions;
using Newtonsoft.Json;
using System.IdentityModel.Tokens.Jwt;

namespace ValtaVan.Mobile.Authentication;

public class AuthService : IAuthService
{
    private readonly CacheItemDatabase _cacheItemDatabase;
    private readonly FirebaseAuthClient _firebaseClient;
    private readonly RefreshToken _refreshToken;
    /// <summary>
    /// Cached session; null until a sign-in or the first read from SecureStorage, and set back to
    /// null by SignOut.
    /// </summary>
    private MobileAuthInfo? _authInfo;

    public AuthService(FirebaseAuthConfig config, CacheItemDatabase cacheItemDatabase)
    {
        _firebaseClient = new FirebaseAuthClient(config);
        _refreshToken = new RefreshToken(config);
        _cacheItemDatabase = cacheItemDatabase;
    }

    public async Task<string> GetTokenAsync()
    {
        // Refreshes when nothing is cached or the cached credential has expired; the fallback to
        // true treats a missing record or missing credential as expired.
        if (_authInfo?.Credential?.IsExpired() ?? true)
        {
            // Loading from storage also assigns _authInfo, which is why the lines below can write
            // through _authInfo rather than the local.
            var authInfo = await GetMobileAuthInfoAsync();

            if (authInfo?.Credential == null)
            {
                // No stored session at all, so there is nothing to refresh and the caller gets a
                // null token.
                return null;
            }

            try
            {
                // Trades the stored refresh token for a new ID token; the new credential replaces
                // the old one as a whole, refresh token included.
                var result = await _refreshToken.ExecuteAsync(new RefreshTokenRequest
                { GrantType = "refresh_token", RefreshToken = authInfo.Credential.RefreshToken });

                _authInfo.Credential = new FirebaseCredential
                {
                    ExpiresIn = result.ExpiresIn, IdToken = result.IdToken, RefreshToken = result.RefreshToken
                };
            }
            catch (FirebaseAuthHttpException)
            {
                // All reasons the user may not be logged in cause them to be logged out of ValtaVan.
                SignOut();
                return null;
            }

            // Persisting right after the refresh keeps the stored copy in step, so a restart
            // reloads the new tokens and not the expired ones.
            var serializedAuth = JsonConvert.SerializeObject(_authInfo);
            await SecureStorage.Default.SetAsync("macro_auth", serializedAuth);
        }

        return _authInfo.Credential.IdToken;
    }

    public async Task<ValtaVanUser> GetUserAsync()
    {
        var authInfo = await GetMobileAuthInfoAsync();

        return authInfo?.ValtaVanUser;
    }

    public async Task<(bool IsEmailVerified, ValtaVanUser User, string ErrorMessage)> SignInAsync(string email,
        string password)
    {
        try
        {
            var credentials = await _firebaseClient.SignInWithEmailAndPasswordAsync(email, password);

            // An unverified account gets no stored session: the caller only sees IsEmailVerified
            // as false, with no user and no message.
            if (!credentials.User.Info.IsEmailVerified)
            {
                return (credentials.User.Info.IsEmailVerified, null, null);
            }

            // User fields come from the ID token's claims mapped by ToUser; IsPremium is always
            // set to false here.
            var token = new JwtSecurityTokenHandler().ReadJwtToken(credentials.User.Credential.IdToken);
            var claims = token.Claims;

            var user = claims.ToUser();

            _authInfo = new MobileAuthInfo
            {
                Credential = credentials.User.Credential,
                ValtaVanUser = new ValtaVanUser
                {
                    FullName = user.FullName,
                    Email = user.Email,
                    IsPremium = false,
                    StreamToken = user.StreamToken,
                    Username = user.Username
                }
            };

            var serializedAuth = JsonConvert.SerializeObject(_authInfo);
            await SecureStorage.Default.SetAsync("macro_auth", serializedAuth);
            // The cache item database is cleared on each successful sign-in, after the new session
            // has been saved.
            await _cacheItemDatabase.DeleteAllAsync();

            return (credentials.User.Info.IsEmailVerified, _authInfo.ValtaVanUser, null);
        }
        catch (FirebaseAuthException fae)
        {
            // Maps known Firebase failure reasons to user-facing text; any other reason falls back
            // to "Error: " followed by the enum name.
            var message = fae.Reason switch
            {
                AuthErrorReason.InvalidEmailAddress => "Invalid email address.",
                AuthErrorReason.MissingEmail => "No email provided.",
                AuthErrorReason.MissingPassword => "No password provided.",
                AuthErrorReason.WrongPassword => "Incorrect password.",
                AuthErrorReason.TooManyAttemptsTryLater => "Too many attempts. Try again later.",
                AuthErrorReason.UnknownEmailAddress => "No user with a matching email address is registered.",
                AuthErrorReason.UserDisabled => "This user was disabled.",
                AuthErrorReason.UserNotFound => "User was not found.",
                _ => $"Error: {fae.Reason}"
            };

            return (false, null, message);
        }
    }

    public void SignOut()
    {
        // Only signs the Firebase client out when it holds a user; the local record and the
        // storage entry are cleared either way.
        if (_firebaseClient.User != null)
        {
            _firebaseClient.SignOut();
        }

        _authInfo = null;
        SecureStorage.Default.Remove("macro_auth");
    }

    public async Task<bool> IsSignedInAsync()
    {
        // Only checks that a stored entry exists; an expired credential still counts as signed in
        // until GetTokenAsync fails to refresh and calls SignOut.
        var serializedAuth = await SecureStorage.Default.GetAsync("macro_auth");
        return serializedAuth != null;
    }

    /// <summary>
    /// Returns the in-memory record, or else deserializes the stored JSON and caches it in
    /// _authInfo; returns null when nothing is stored.
    /// </summary>
    private async Task<MobileAuthInfo?> GetMobileAuthInfoAsync()
    {
        if (_authInfo != null)
        {
            return _authInfo;
        }

        var serializedAuth = await SecureStorage.Default.GetAsync("macro_auth");
        if (serializedAuth == null)
        {
            return null;
        }

        _authInfo = JsonConvert.DeserializeObject<MobileAuthInfo>(serializedAuth);

        return _authInfo;
    }
}

/// <summary>
/// Shape serialized to SecureStorage: the Firebase credential plus the app user built at sign-in.
/// </summary>
internal class MobileAuthInfo
{
    public FirebaseCredential Credential { get; set; }

    public ValtaVanUser ValtaVanUser { get; set; }
}
