/*
 * Runs the first step of password reset: it shows a SignUpStep with one email LoginInput, checks
 * the typed address, asks the user-management service to send a reset link, and on success pushes
 * SignInResetPassword2 onto the sign-in stack. The email text and error message are fields shared
 * by rendering and NextStep. The input's change callback writes the email field, and each early
 * return in NextStep leaves an error that SignUpStep receives on the re-render after the callback.
 * Back pops the current page.
 */
using ValtaVan.Models.Authentication;
using ValtaVan.UILibrary.Components.UI;
using ValtaVan.UILibrary.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using System;
using System.Net.Mail;
using System.Threading.Tasks;

namespace ValtaVan.UILibrary.Components.Landing;

public class SignInResetPassword1 : ComponentBase
{
    [Inject]
    private ISignInStackService _signInStackService { get; set; }
    [Inject]
    private IUserManagementService _userManagementService { get; set; }

    private string _forgotPasswordEmail = string.Empty;
    private string? _errorMessage = null;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<SignUpStep>(0);
        __builder.AddAttribute(1, "OnBack", EventCallback.Factory.Create(this, BackStep));
        __builder.AddAttribute(2, "ButtonName", "Send Link");
        __builder.AddAttribute(3, "Title", "Forgot your password?");
        __builder.AddAttribute(4, "Subtitle", "Whats your email? We will send you a password reset link.");
        __builder.AddAttribute(5, "ErrorMessage", _errorMessage);
        __builder.AddAttribute(6, "OnNext", EventCallback.Factory.Create(this, NextStep));
        __builder.AddAttribute(7, "ChildContent", (RenderFragment)((__builder2) =>
        {
            __builder2.OpenComponent<LoginInput>(8);
            __builder2.AddAttribute(9, "Placeholder", "Email");
            __builder2.AddAttribute(10, "Id", "forgotPasswordInput");
            __builder2.AddAttribute(11, "InputValue", _forgotPasswordEmail);
            // Hand-made two-way binding: each edit in LoginInput is stored here, and because the
            // callback's receiver is this component, Blazor re-renders it afterwards.
            __builder2.AddAttribute(12, "InputValueChanged", EventCallback.Factory.Create<string>(this, (value) => { _forgotPasswordEmail = value; }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }

    private void BackStep()
    {
        _signInStackService.PopPage();
    }

    private async Task NextStep()
    {
        // Whitespace-only input counts as empty, so "   " gets this message rather than reaching
        // the format check.
        if (string.IsNullOrWhiteSpace(_forgotPasswordEmail))
        {
            _errorMessage = "Email cannot be empty. Enter an email.";
            return;
        }

        if (!IsValidEmail(_forgotPasswordEmail))
        {
            _errorMessage = "The email entered is not a valid email.";
            return;
        }

        var forgotPasswordModel = new ForgotPasswordRequest
        {
            Email = _forgotPasswordEmail
        };

        // A null result is success; any non-null string is shown as the error and the page stays
        // where it is.
        string? result = await _userManagementService.SendPasswordResetLink(forgotPasswordModel);
        if (result != null)
        {
            _errorMessage = result;
            return;
        }

        _errorMessage = null;
        _signInStackService.PushPage<SignInResetPassword2>();
    }

    private bool IsValidEmail(string email)
    {
        try
        {
            var addr = new MailAddress(email);
            return true;
        }
        catch (FormatException)
        {
            return false;
        }
    }
}
