using IElement = AngleSharp.Dom.IElement;
using Bunit;
using Microsoft.Maui;
using PhoneEssentials;
using ValtaVan.Mobile;
using ValtaVan.UILibrary.Authentication;
using Xunit;

namespace ValtaVan.Tests.Jobs;

public class AccountJobTests
{
    // The page on top of the sign-in stack (the pages under it stay in the DOM, hidden).
    private static IElement Top(IRenderedComponent<RouterMobile> router) =>
        router.FindAll(".popup-wrapper:not([hidden])").Last();

    /// <summary>
    /// Waits until the top page has a next button, because a step's page renders asynchronously. It
    /// then calls Top again so the click lands on whatever page is on top at that moment.
    /// </summary>
    private static void Next(IRenderedComponent<RouterMobile> router)
    {
        router.WaitForAssertion(() => Assert.NotNull(Top(router).QuerySelector(".next-button")));
        Top(router).QuerySelector(".next-button")!.Click();
    }

    /// <summary>
    /// bUnit's Input raises the input event with the value, as typing would, on the first element
    /// matching the selector.
    /// </summary>
    private static void Input(IRenderedComponent<RouterMobile> router, string id, string value) => router.Find(id).Input(value);

    // A button of the dialog that is open (closed dialogs of other pages stay in the DOM).
    private static void ClickInOpenDialog(IRenderedComponent<RouterMobile> router, string text) =>
        router.FindAll(".modal-backdrop[style*='display: block'] button").First(b => b.TextContent == text).Click();

    [Fact]
    public void Signed_out_the_app_opens_on_the_sign_in_page_without_the_tab_bar()
    {
        using var screen = new AppScreen();

        var router = screen.Start();

        // Signed out, the router moves to /signin only after its sign-in check finishes, so both
        // the URL and the email field are awaited.
        router.WaitForAssertion(() => Assert.EndsWith("/signin", screen.Navigation.Uri));
        router.WaitForAssertion(() => Assert.NotNull(router.Find("#emailInput")));
        Assert.Empty(router.FindAll(".nav-footer"));
    }

    [Fact]
    public async Task Sign_up_refuses_empty_fields_and_a_taken_username_then_creates_an_account_to_verify()
    {
        // Creates a user named from "taken" so that the username step has a name to refuse.
        var taken = await TestApi.CreateVerifiedUserAsync("taken");
        using var screen = new AppScreen();
        var router = screen.Start();
        router.WaitForElement("button.sign-up").Click();

        // Pressing next with the name still empty keeps the flow on the name page and shows the
        // error there.
        Next(router);
        router.WaitForAssertion(() => Assert.Contains("Name cannot be empty. Enter your name.", router.Markup));
        Input(router, "#fullNameInput", "New Person");
        Next(router);

        router.WaitForAssertion(() => router.Find("#usernameInput"));
        Input(router, "#usernameInput", taken.Username);
        Next(router);
        router.WaitForAssertion(() => Assert.Contains("Username is already taken.", router.Markup));
        // "new" followed by the 32 hex digits of a Guid makes 35 characters; [..16] keeps "new"
        // plus 13 hex digits, a name no earlier run has used.
        var username = $"new{Guid.NewGuid():N}"[..16];
        Input(router, "#usernameInput", username);
        Next(router);

        router.WaitForAssertion(() => router.Find("#signUpEmailInput"));
        Input(router, "#signUpEmailInput", $"{username}@mail.example");
        Next(router);
        router.WaitForAssertion(() => Assert.Contains("Password cannot be empty. Enter a password.", router.Markup));
        Input(router, "#signUpPasswordInput", "secret123");
        Next(router);

        // Only the page on top is searched, since the earlier sign-up pages stay in the DOM
        // hidden.
        router.WaitForAssertion(() => Assert.Contains("Verify your email", Top(router).TextContent));
        Assert.StartsWith("http://", await TestApi.WaitForLinkAsync("Verification", $"{username}@mail.example"));
    }

    /// <summary>
    /// The "EMAIL" placeholder is swapped for the created user's email on the input line below,
    /// since attribute data must be constant and that email exists only at run time.
    /// </summary>
    [Theory]
    [InlineData("", "secret123", "No email provided.")]
    [InlineData("EMAIL", "", "No password provided.")]
    [InlineData("nobody@mail.example", "secret123", "No user with a matching email address is registered.")]
    [InlineData("EMAIL", "wrong-password", "Incorrect password.")]
    public async Task Sign_in_shows_the_reason_it_was_refused(string email, string password, string message)
    {
        var user = await TestApi.CreateVerifiedUserAsync();
        using var screen = new AppScreen();
        var router = screen.Start();
        router.WaitForAssertion(() => router.Find("#emailInput"));

        Input(router, "#emailInput", email == "EMAIL" ? user.Email : email);
        Input(router, "#passwordInput", password);
        router.Find("button.sign-in").Click();

        // Each refusal shows its reason in the sign-in page's error element.
        router.WaitForAssertion(() => Assert.Equal(message, router.Find(".error-message").TextContent));
        // A refused sign-in must leave the app without a session.
        Assert.False(await screen.Get<IAuthService>().IsSignedInAsync());
    }

    [Fact]
    public async Task An_unverified_account_is_offered_the_verification_email_again()
    {
        // "unverified" (10 characters) plus 10 hex digits makes 20 characters; the request below
        // reuses those same 20 characters as the username.
        var email = $"unverified{Guid.NewGuid():N}"[..20] + "@mail.example";
        using (var client = new HttpClient { BaseAddress = new Uri(TestApi.Url) })
        {
            TestApi.EnsureStarted();
            // Created through the API and never verified, so the account exists but cannot sign in
            // yet.
            var created = await client.PostAsync("api/user/create", new StringContent(
                $"{{\"fullName\":\"Un Verified\",\"username\":\"{email[..20]}\",\"email\":\"{email}\",\"password\":\"secret123\"}}",
                System.Text.Encoding.UTF8, "application/json"));
            created.EnsureSuccessStatusCode();
        }
        // Waits for the first verification link so that the count checked after Resend starts from
        // one.
        await TestApi.WaitForLinkAsync("Verification", email);
        using var screen = new AppScreen();
        var router = screen.Start();
        router.WaitForAssertion(() => router.Find("#emailInput"));

        Input(router, "#emailInput", email);
        Input(router, "#passwordInput", "secret123");
        router.Find("button.sign-in").Click();
        router.WaitForAssertion(() => Assert.Contains("has not been verified yet", router.Markup));
        ClickInOpenDialog(router, "Resend");

        // Two printed links, one from creation and one from Resend, show that the dialog's button
        // sent the mail again.
        await WaitUntilAsync(() => Task.FromResult(TestApi.Printed($"Verification link for {email}") == 2));
        Assert.DoesNotContain(".nav-footer", router.Markup);
    }

    [Fact]
    public async Task A_verified_user_signs_in_lands_on_home_and_stays_signed_in_after_a_restart()
    {
        var user = await TestApi.CreateVerifiedUserAsync();
        // Both screens share this directory, so the second one reads what the first one stored.
        var phoneData = TestPhone.NewAppDataDirectory();
        using (var screen = new AppScreen(phoneData))
        {
            await screen.StartSignedInAsync(user);
            Assert.DoesNotContain("signin", screen.Navigation.Uri);
        }

        // A fresh AppScreen over the same data directory acts as a restart; it must reach the tab
        // bar without going through sign-in.
        using var restarted = new AppScreen(phoneData);
        var home = restarted.Start();
        home.WaitForAssertion(() => Assert.NotEmpty(home.FindAll(".nav-footer")), TimeSpan.FromSeconds(30));
        Assert.DoesNotContain("signin", restarted.Navigation.Uri);
    }

    [Fact]
    public async Task Reset_password_checks_the_email_sends_a_link_and_the_new_password_signs_in()
    {
        var user = await TestApi.CreateVerifiedUserAsync();
        using var screen = new AppScreen();
        var router = screen.Start();
        router.WaitForElement("button.forgot-password").Click();

        // An empty email is refused before any format check.
        Next(router);
        router.WaitForAssertion(() => Assert.Contains("Email cannot be empty. Enter an email.", router.Markup));
        Input(router, "#forgotPasswordInput", "not an email");
        Next(router);
        router.WaitForAssertion(() => Assert.Contains("The email entered is not a valid email.", router.Markup));
        Input(router, "#forgotPasswordInput", user.Email);
        Next(router);
        router.WaitForAssertion(() => Assert.Contains("Password reset link sent!", Top(router).TextContent));

        var link = await TestApi.WaitForLinkAsync("Password reset", user.Email);
        using (var client = new HttpClient())
        {
            // The code is the part of the query after "code="; it is posted back with the new
            // password, as the reset page's form would do.
            var code = new Uri(link).Query.Split("code=")[1];
            var reset = await client.PostAsync(link, new FormUrlEncodedContent(new Dictionary<string, string> { { "code", code }, { "password", "newsecret" } }));
            reset.EnsureSuccessStatusCode();
        }

        // The back button returns from the "link sent" page to the sign-in page.
        Top(router).QuerySelector(".back-button")!.Click();
        router.WaitForAssertion(() => router.Find("#emailInput"));
        // StartSignedInAsync times out unless the new password reaches the Home tab.
        await screen.StartSignedInAsync((user.Username, user.Email, "newsecret"));
    }

    [Fact]
    public async Task Sign_out_from_settings_returns_to_sign_in_and_forgets_the_token()
    {
        var user = await TestApi.CreateVerifiedUserAsync();
        using var screen = new AppScreen();
        var router = await OpenSettingsAsync(screen, user);

        // The button is found by its text.
        router.FindAll("button").First(b => b.TextContent == "Logout").Click();

        router.WaitForAssertion(() => router.Find("#emailInput"));
        // After logout the stored token is gone.
        Assert.Null(await screen.Get<IAuthService>().GetTokenAsync());
    }

    [Fact]
    public async Task Delete_account_removes_it_on_the_server_and_it_can_no_longer_sign_in()
    {
        var user = await TestApi.CreateVerifiedUserAsync();
        using var screen = new AppScreen();
        var router = await OpenSettingsAsync(screen, user);

        router.Find(".advanced-button").Click();
        // The delete button and its confirmation dialog render only after the advanced section
        // opens, so each is awaited.
        router.WaitForElement(".container__delete-button").Click();
        router.WaitForElement(".modal-backdrop[style*='display: block'] button");
        ClickInOpenDialog(router, "Delete");
        router.WaitForAssertion(() => Assert.EndsWith("/signin", screen.Navigation.Uri), TimeSpan.FromSeconds(30));

        // Requests still on their way when the account went are refused, so the page reloads to sign-in.
        using var reloaded = new AppScreen();
        // A fresh app with no stored token starts on sign-in.
        var signIn = reloaded.Start();
        signIn.WaitForAssertion(() => signIn.Find("#emailInput"));
        Input(signIn, "#emailInput", user.Email);
        Input(signIn, "#passwordInput", user.Password);
        signIn.Find("button.sign-in").Click();
        // The server no longer knows the email, which shows the account was removed rather than
        // only signed out.
        signIn.WaitForAssertion(() => Assert.Equal("No user with a matching email address is registered.", signIn.Find(".error-message").TextContent));
    }

    [Fact]
    public async Task Settings_hand_support_mails_to_the_phone_and_show_its_app_version()
    {
        var user = await TestApi.CreateVerifiedUserAsync();
        using var screen = new AppScreen();
        var router = await OpenSettingsAsync(screen, user);

        // The settings page shows the app version, and with this setup it contains "1.0".
        router.WaitForAssertion(() => Assert.Contains("1.0", router.Find(".container__version").TextContent));
        router.FindAll("button").First(b => b.TextContent == "Report Issue").Click();
        router.FindAll("button").First(b => b.TextContent == "Feature Request").Click();

        // Phone.Log records each launcher call, so two mailto lines mean each button handed a mail
        // to the phone.
        await WaitUntilAsync(() => Task.FromResult(Phone.Log.Count(l => l.StartsWith("launcher mailto:")) >= 2));
    }

    [Fact]
    public async Task A_refused_token_signs_the_user_out_to_the_sign_in_page()
    {
        var user = await TestApi.CreateVerifiedUserAsync();
        using var screen = new AppScreen();
        var router = await screen.StartSignedInAsync(user);

        // The account is gone on the server, so its token is refused from now on.
        using (var client = new HttpClient { BaseAddress = new Uri(TestApi.Url) })
        {
            // Uses the app's own token to delete the account behind its back.
            client.DefaultRequestHeaders.Authorization = new("Bearer", await screen.Get<IAuthService>().GetTokenAsync());
            (await client.GetAsync("api/user/delete")).EnsureSuccessStatusCode();
        }
        // Opening the last tab makes the app send a request with the now-refused token.
        router.FindAll(".nav-footer-item").Last().Click();

        router.WaitForAssertion(() => Assert.EndsWith("/signin", screen.Navigation.Uri), TimeSpan.FromSeconds(30));
        Assert.False(await screen.Get<IAuthService>().IsSignedInAsync());
    }

    [Fact]
    public async Task An_unexpected_error_is_logged_shown_and_Okay_reloads_the_web_view()
    {
        var user = await TestApi.CreateVerifiedUserAsync();
        using var screen = new AppScreen();
        // The home feed's JS call fails, so the failure surfaces right after a successful sign-in.
        screen.Context.JSInterop.Setup<string>("getActivitiesFromHomeFeed", _ => true).SetException(new InvalidOperationException("feed broke"));
#pragma warning disable CS0618
        // Keeps the current web view so the test can later check that Okay replaced it.
        var page = (MainPage)screen.App.MainPage!;
#pragma warning restore CS0618
        var webView = page.WebView;
        var router = screen.Start();

        router.WaitForAssertion(() => router.Find("#emailInput"));
        Input(router, "#emailInput", user.Email);
        Input(router, "#passwordInput", user.Password);
        router.Find("button.sign-in").Click();

        router.WaitForAssertion(() => Assert.Contains("Opps, looks like something went wrong.", router.Markup), TimeSpan.FromSeconds(30));
        // The app reports the error to the server, which prints it exactly once.
        Assert.Equal(1, TestApi.Printed("feed broke"));
        ClickInOpenDialog(router, "Okay");
        // Okay reloads by putting a new web view instance in the page.
        router.WaitForAssertion(() => Assert.NotSame(webView, page.WebView));
    }

    /// <summary>
    /// Signs in, opens the last tab, then the gear, and returns once the advanced button shows the
    /// settings page is ready.
    /// </summary>
    private static async Task<IRenderedComponent<RouterMobile>> OpenSettingsAsync(AppScreen screen, (string Username, string Email, string Password) user)
    {
        var router = await screen.StartSignedInAsync(user);
        router.FindAll(".nav-footer-item").Last().Click();
        router.WaitForElement(".header__buttons-gear").Click();
        router.WaitForAssertion(() => router.Find(".advanced-button"));
        return router;
    }

    /// <summary>
    /// Polls up to 50 times, 100 ms apart (about five seconds). The final check is an assertion, so
    /// a timeout fails the test instead of passing silently.
    /// </summary>
    private static async Task WaitUntilAsync(Func<Task<bool>> condition)
    {
        for (var i = 0; i < 50 && !await condition(); i++)
        {
            await Task.Delay(100);
        }

        Assert.True(await condition());
    }
}
