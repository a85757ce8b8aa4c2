using Bunit;
using Xunit;

namespace ValtaVan.Tests.Jobs;

public class AccountJobTests
{
    [Fact]
    public void Signed_out_the_app_opens_on_the_sign_in_page_without_the_tab_bar()
    {
        using var screen = new AppScreen();

        var router = screen.Start();

        router.WaitForAssertion(() => Assert.EndsWith("/signin", screen.Navigation.Uri));
        router.WaitForAssertion(() => Assert.NotNull(router.Find("#emailInput")));
        Assert.Empty(router.FindAll(".nav-footer"));
    }

    [Fact]
    public async Task A_verified_user_signs_in_lands_on_home_and_stays_signed_in_after_a_restart()
    {
        var user = await TestApi.CreateVerifiedUserAsync();
        var phoneData = TestPhone.NewAppDataDirectory();
        using (var screen = new AppScreen(phoneData))
        {
            var router = await screen.StartSignedInAsync(user);
            Assert.DoesNotContain("signin", screen.Navigation.Uri);
        }

        using var restarted = new AppScreen(phoneData);
        var home = restarted.Start();
        home.WaitForAssertion(() => Assert.NotEmpty(home.FindAll(".nav-footer")), TimeSpan.FromSeconds(10));
        Assert.DoesNotContain("signin", restarted.Navigation.Uri);
    }
}
