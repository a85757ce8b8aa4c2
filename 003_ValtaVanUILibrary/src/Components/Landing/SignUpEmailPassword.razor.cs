/*
 * Last input step of sign-up: shows email and password fields inside a SignUpStep frame and writes
 * what is typed straight into the CreateUser handed down by the earlier steps. On Next it checks
 * that the email is present and parseable and that the password is present, then asks
 * IUserManagementService to create the account. A non-null result is an error message shown in the
 * frame; null moves on to SignUpVerifyEmail. Back pops this page.
 */
using ValtaVan.Models.Authentication;
using ValtaVan.UILibrary.Components.UI;
using ValtaVan.UILibrary.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Net.Mail;

namespace ValtaVan.UILibrary.Components.Landing
{
    public class SignUpEmailPassword : ComponentBase
    {
        [Inject]
        private ISignInStackService _signInStackService { get; set; }
        [Inject]
        private IUserManagementService _userManagementService { get; set; }

        /// <summary>
        /// The same object SignUpUsername filled; it must be set before the first render, which
        /// dereferences it.
        /// </summary>
        [Parameter] public CreateUser CreateUser { get; set; }

        private string _errorMessage = null;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SignUpStep>(0);
            builder.AddAttribute(1, "OnBack", EventCallback.Factory.Create(this, BackStep));
            builder.AddAttribute(2, "ButtonName", "Create Account");
            builder.AddAttribute(3, "Title", "Email and password");
            builder.AddAttribute(4, "Subtitle", "You sign in with these. We will send you an email to verify your account.");
            builder.AddAttribute(5, "ErrorMessage", _errorMessage);
            // Callbacks created with this as receiver make the component re-render after each
            // handler, which is how a changed _errorMessage reaches SignUpStep.
            builder.AddAttribute(6, "OnNext", EventCallback.Factory.Create(this, NextStep));
            builder.AddAttribute(7, "ChildContent", (RenderFragment)((builder2) =>
            {
                builder2.OpenComponent<LoginInput>(8);
                builder2.AddAttribute(9, "Placeholder", "Email");
                builder2.AddAttribute(10, "Id", "signUpEmailInput");
                builder2.AddAttribute(11, "IsEmail", true);
                builder2.AddAttribute(12, "InputValue", CreateUser.Email);
                builder2.AddAttribute(13, "InputValueChanged", EventCallback.Factory.Create<string>(this, (value) => { CreateUser.Email = value; }));
                builder2.CloseComponent();

                builder2.OpenComponent<LoginInput>(14);
                builder2.AddAttribute(15, "Placeholder", "Password");
                builder2.AddAttribute(16, "Id", "signUpPasswordInput");
                builder2.AddAttribute(17, "IsPassword", true);
                builder2.AddAttribute(18, "InputValue", CreateUser.Password);
                builder2.AddAttribute(19, "InputValueChanged", EventCallback.Factory.Create<string>(this, (value) => { CreateUser.Password = value; }));
                builder2.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BackStep()
        {
            _signInStackService.PopPage();
        }

        private async Task NextStep()
        {
            // The blank check comes before the format check: IsValidEmail catches only
            // FormatException, while MailAddress rejects null or empty text with other exceptions.
            if (string.IsNullOrWhiteSpace(CreateUser.Email))
            {
                _errorMessage = "Email cannot be empty. Enter an email.";
                return;
            }

            if (!IsValidEmail(CreateUser.Email))
            {
                _errorMessage = "The email entered is not a valid email.";
                return;
            }

            // Only blank passwords are rejected here; no length or strength rule is applied.
            if (string.IsNullOrWhiteSpace(CreateUser.Password))
            {
                _errorMessage = "Password cannot be empty. Enter a password.";
                return;
            }

            string result = await _userManagementService.CreateUserAsync(CreateUser);
            // A non-null result is the message to show; the page stays so the user can correct the
            // fields.
            if (result != null)
            {
                _errorMessage = result;
                return;
            }

            _errorMessage = null;
            _signInStackService.PushPage<SignUpVerifyEmail>();
        }

        private bool IsValidEmail(string email)
        {
            try
            {
                // Valid means only that MailAddress can parse the text; the mailbox itself is not
                // checked.
                var addr = new MailAddress(email);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
