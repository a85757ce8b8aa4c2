/*
 * Shows who wrote and who last edited an entry, and opens their profiles when a name is clicked.
 * Each click handler awaits the cascaded authentication state, turns the signed-in user's claims
 * into a user, and builds profile page parameters for the clicked name. The markup's onerror
 * handlers set the two flags below so that a portrait that fails to load is replaced by a
 * placeholder icon.
 */
using ValtaVan.Models.Extensions;
using ValtaVan.UILibrary.Adapters;
using ValtaVan.UILibrary.Extensions;
using ValtaVan.UILibrary.Services;
using ValtaVan.UILibrary.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;

namespace ValtaVan.UILibrary.Components.UI;

public partial class AuthorRow
{
    /// <summary>
    /// When this is null, the markup hides the arrow and the whole Edited By block, so
    /// NavToEditedBy cannot be reached.
    /// </summary>
    [Parameter]
    public string EditedBy { get; set; } = null!;

    [Parameter]
    public string Author { get; set; } = null!;

    [CascadingParameter]
    private Task<AuthenticationState> AuthenticationState { get; set; } = null!;

    [CascadingParameter]
    public MainLayout.MainLayoutWeb WebLayout { get; set; } = null!;

    [Inject]
    private IPageStackService _pageStackService { get; set; } = null!;

    private async Task NavToAuthor()
    {
        var user = (await AuthenticationState).User.Claims.ToUser();
        var parameters = Profile.ProfilePage.GetParameters(Author, false, false, false);

        // Check if this is the signed-in user or another user
        if (user.Username == Author)
            _pageStackService.NavigateToPageOnSpecifiedTab<Profile.ProfilePage>(TabType.Profile, parameters);
        else
            // Open on top of the current stack
            _pageStackService.PushPage<Profile.ProfilePage>(parameters);
    }

    private async Task NavToEditedBy()
    {
        var user = (await AuthenticationState).User.Claims.ToUser();
        var parameters = Profile.ProfilePage.GetParameters(EditedBy, false, false, false);

        // Check if this is the signed-in user or another user
        if (user.Username == EditedBy)
            _pageStackService.NavigateToPageOnSpecifiedTab<Profile.ProfilePage>(TabType.Profile, parameters);
        else
            // Open on top of the current stack
            _pageStackService.PushPage<Profile.ProfilePage>(parameters);
    }

    /// <summary>
    /// Nothing resets these flags, so a portrait that failed once is not retried while the
    /// component lives.
    /// </summary>
    private bool _authorPicDidntLoad;
    private bool _editedByPicDidntLoad;
}
