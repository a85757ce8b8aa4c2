// Stand-in for ValtaVan's backend server and its sign-in service: sign-up with an e-mailed (here: printed)
// verification link, sign-in and token refresh for the app's Firebase.Auth stand-in, password reset, and
// the user directory and account endpoints.
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Mail;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.IdentityModel.Tokens;
using ValtaVan.Models.Authentication;
using ValtaVan.Models.User;

namespace ValtaVan.Api;

// Issues the ID token whose claims the app reads (ClaimsExtensions.ToUser) and the feed service token.
public class TokenIssuer
{
    private readonly SigningCredentials _idCredentials;
    private readonly SigningCredentials _feedCredentials;

    public TokenIssuer(IConfiguration config)
    {
        SigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(config["Identity:SigningKey"]!));
        Lifetime = config.GetValue("Identity:TokenLifetimeSeconds", 3600);
        _idCredentials = new SigningCredentials(SigningKey, SecurityAlgorithms.HmacSha256);
        var feedKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(config["Feed:Secret"]!));
        _feedCredentials = new SigningCredentials(feedKey, SecurityAlgorithms.HmacSha256);
    }

    public SymmetricSecurityKey SigningKey { get; }
    public int Lifetime { get; }

    public string CreateIdToken(Account account)
    {
        var claims = new[]
        {
            new Claim("username", account.Username),
            new Claim("name", account.FullName),
            new Claim("email", account.Email),
            new Claim("streamToken", Write(new JwtSecurityToken(claims: [new Claim("user_id", account.Username)], signingCredentials: _feedCredentials))),
            new Claim("isPremium", "false"),
        };
        return Write(new JwtSecurityToken(claims: claims, expires: DateTime.UtcNow.AddSeconds(Lifetime), signingCredentials: _idCredentials));
    }

    private static string Write(JwtSecurityToken token)
    {
        return new JwtSecurityTokenHandler().WriteToken(token);
    }
}

public static partial class IdentityEndpoints
{
    // A username is also the id of the user's feeds, which the feed client allows only letters, digits, '_' and '-'.
    private const string UsernameRule = "A username has 3 to 30 letters, digits, '_' or '-'.";
    private const string NoSuchEmail = "No user with a matching email address is registered.";

    [GeneratedRegex("^[a-z0-9_-]{3,30}$")]
    private static partial Regex UsernamePattern();

    private record SignInRequest(string? Email, string? Password);
    private record TokenRequest(string? GrantType, string? RefreshToken);

    public static void Map(WebApplication app, RouteGroupBuilder api)
    {
        app.MapPost("identity/signin", async (HttpRequest request, Store store, TokenIssuer tokens) =>
        {
            var body = await request.ReadJsonAsync<SignInRequest>();
            var email = body?.Email?.Trim().ToLowerInvariant();
            if (string.IsNullOrEmpty(email)) return AuthError("MISSING_EMAIL");
            if (string.IsNullOrEmpty(body!.Password)) return AuthError("MISSING_PASSWORD");
            if (!IsEmail(email)) return AuthError("INVALID_EMAIL");

            lock (store)
            {
                var account = store.FindByEmail(email);
                if (account == null) return AuthError("EMAIL_NOT_FOUND");
                if (account.LockedUntil > DateTime.UtcNow) return AuthError("TOO_MANY_ATTEMPTS_TRY_LATER");
                if (!account.HasPassword(body.Password))
                {
                    if (++account.FailedSignIns >= 5)
                    {
                        account.FailedSignIns = 0;
                        account.LockedUntil = DateTime.UtcNow.AddMinutes(5);
                    }

                    return AuthError("INVALID_PASSWORD");
                }

                account.FailedSignIns = 0;
                var refreshToken = NewCode();
                store.RefreshTokens[refreshToken] = account.Username;
                return Http.Json(new
                {
                    idToken = tokens.CreateIdToken(account), refreshToken, expiresIn = tokens.Lifetime,
                    localId = account.Username, email = account.Email, emailVerified = account.EmailVerified
                });
            }
        });

        app.MapPost("identity/token", async (HttpRequest request, Store store, TokenIssuer tokens) =>
        {
            var body = await request.ReadJsonAsync<TokenRequest>();
            if (body?.GrantType != "refresh_token") return AuthError("INVALID_GRANT_TYPE");

            lock (store)
            {
                if (body.RefreshToken == null
                    || !store.RefreshTokens.TryGetValue(body.RefreshToken, out var username)
                    || !store.Accounts.TryGetValue(username, out var account))
                {
                    return AuthError("INVALID_REFRESH_TOKEN");
                }

                return Http.Json(new { idToken = tokens.CreateIdToken(account), refreshToken = body.RefreshToken, expiresIn = tokens.Lifetime });
            }
        });

        app.MapGet("identity/verify", (string? code, Store store) =>
        {
            lock (store)
            {
                var account = store.Accounts.Values.FirstOrDefault(a => code != null && a.VerifyCode == code);
                if (account == null) return Http.Page("Link expired", "<p>This verification link is no longer valid.</p>", StatusCodes.Status400BadRequest);

                account.EmailVerified = true;
                account.VerifyCode = null;
                return Http.Page("Email verified", "<p>Your email address is verified. You can sign in to ValtaVan now.</p>");
            }
        });

        app.MapGet("identity/resetpassword", (string? code, Store store) =>
        {
            lock (store)
            {
                return store.Accounts.Values.Any(a => code != null && a.ResetCode == code)
                    ? ResetForm(code!, null)
                    : Http.Page("Link expired", "<p>This password reset link is no longer valid.</p>", StatusCodes.Status400BadRequest);
            }
        });

        app.MapPost("identity/resetpassword", async (HttpRequest request, Store store) =>
        {
            if (!request.HasFormContentType) return Http.Page("Choose a new password", "<p>Send the form from the reset link.</p>", StatusCodes.Status400BadRequest);

            var form = await request.ReadFormAsync();
            string code = form["code"].ToString(), password = form["password"].ToString();
            lock (store)
            {
                var account = store.Accounts.Values.FirstOrDefault(a => code != "" && a.ResetCode == code);
                if (account == null) return Http.Page("Link expired", "<p>This password reset link is no longer valid.</p>", StatusCodes.Status400BadRequest);
                if (password.Length < 6) return ResetForm(code, "The password must be at least 6 characters long.");

                account.SetPassword(password);
                account.ResetCode = null;
                account.LockedUntil = default;
                foreach (var token in store.RefreshTokens.Where(t => t.Value == account.Username).Select(t => t.Key).ToArray())
                {
                    store.RefreshTokens.Remove(token);
                }

                return Http.Page("Password changed", "<p>Your password was changed. You can sign in to ValtaVan with it now.</p>");
            }
        });

        api.MapPost("user/create", async (HttpRequest request, Store store) =>
        {
            var user = await request.ReadJsonAsync<CreateUser>();
            var fullName = user?.FullName?.Trim();
            var username = user?.Username?.Trim().ToLowerInvariant();
            var email = user?.Email?.Trim().ToLowerInvariant();
            var password = user?.Password;
            if (string.IsNullOrEmpty(fullName) || string.IsNullOrEmpty(username) || string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
            {
                return Http.Fail("Full name, username, email and password are all required.");
            }

            if (!UsernamePattern().IsMatch(username)) return Http.Fail(UsernameRule);
            if (!IsEmail(email)) return Http.Fail("The email entered is not a valid email.");
            if (password.Length < 6) return Http.Fail("The password must be at least 6 characters long.");

            lock (store)
            {
                if (store.Accounts.ContainsKey(username)) return Http.Fail("Username is already taken.");
                if (store.FindByEmail(email) != null) return Http.Fail("An account with this email address already exists.");

                var account = new Account { Username = username, FullName = fullName, Email = email, VerifyCode = NewCode() };
                account.SetPassword(password);
                store.Accounts[username] = account;
                store.DataOf(username);
                PrintLink(request, "Verification", email, "identity/verify", account.VerifyCode);
                return Results.Ok();
            }
        }).AllowAnonymous();

        api.MapPost("user/verify", async (HttpRequest request, Store store) =>
        {
            var body = await request.ReadJsonAsync<VerificationRequest>();
            var email = body?.Email?.Trim().ToLowerInvariant() ?? "";
            lock (store)
            {
                var account = store.FindByEmail(email);
                if (account == null) return Http.Fail(NoSuchEmail);
                if (account.EmailVerified) return Http.Fail("This email address is already verified.");

                account.VerifyCode ??= NewCode();
                PrintLink(request, "Verification", email, "identity/verify", account.VerifyCode);
                return Results.Ok();
            }
        }).AllowAnonymous();

        api.MapPost("user/forgotpassword", async (HttpRequest request, Store store) =>
        {
            var body = await request.ReadJsonAsync<ForgotPasswordRequest>();
            var email = body?.Email?.Trim().ToLowerInvariant() ?? "";
            lock (store)
            {
                var account = store.FindByEmail(email);
                if (account == null) return Http.Fail(NoSuchEmail);

                account.ResetCode = NewCode();
                PrintLink(request, "Password reset", email, "identity/resetpassword", account.ResetCode);
                return Results.Ok();
            }
        }).AllowAnonymous();

        // 2xx when the name is free; the app shows the text otherwise.
        api.MapGet("user/username/{username}", (string username, Store store) =>
        {
            username = username.ToLowerInvariant();
            if (!UsernamePattern().IsMatch(username)) return Http.Fail(UsernameRule);

            lock (store)
            {
                return store.Accounts.ContainsKey(username) ? Http.Fail("Username is already taken.") : Results.Ok();
            }
        }).AllowAnonymous();

        // Called after each sign-in: lists the user in the directory under the token's name.
        api.MapGet("user/update", (ClaimsPrincipal user, Store store) =>
        {
            lock (store)
            {
                store.Directory[user.Me()] = new UserResult { Username = user.Me(), FullName = user.FindFirst("name")?.Value };
                return Results.Ok();
            }
        });

        api.MapGet("user/delete", (ClaimsPrincipal user, Store store) =>
        {
            lock (store)
            {
                store.DeleteUser(user.Me());
                return Results.Ok();
            }
        });

        api.MapGet("users", (Store store) =>
        {
            lock (store)
            {
                return Http.Json(store.Directory.Values.OrderBy(u => u.Username).ToArray());
            }
        });

        api.MapGet("users/{username}", (string username, Store store) =>
        {
            lock (store)
            {
                return store.Directory.TryGetValue(username.ToLowerInvariant(), out var result) ? Http.Json(result) : Results.NotFound();
            }
        });
    }

    private static IResult AuthError(string code)
    {
        // Firebase Auth's REST error body also carries the numeric code and an errors list beside
        // the message. This stub sends only the message text, with status 400.
        return Http.Json(new { error = new { message = code } }, StatusCodes.Status400BadRequest);
    }

    private static bool IsEmail(string email)
    {
        return MailAddress.TryCreate(email, out var address) && address.Address == email;
    }

    private static string NewCode()
    {
        return Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(20));
    }

    // Stands in for the e-mail: the link goes to this server's console.
    private static void PrintLink(HttpRequest request, string kind, string email, string path, string code)
    {
        Console.WriteLine($"{kind} link for {email}: {request.Scheme}://{request.Host}{request.PathBase}/{path}?code={code}");
    }

    private static IResult ResetForm(string code, string? error)
    {
        var message = error == null ? "" : $"<p>{WebUtility.HtmlEncode(error)}</p>";
        return Http.Page("Choose a new password", $"{message}<form method=\"post\"><input type=\"hidden\" name=\"code\" value=\"{WebUtility.HtmlEncode(code)}\">"
            + "<label>New password <input type=\"password\" name=\"password\" minlength=\"6\" required></label> <button>Save</button></form>",
            error == null ? StatusCodes.Status200OK : StatusCodes.Status400BadRequest);
    }
}
