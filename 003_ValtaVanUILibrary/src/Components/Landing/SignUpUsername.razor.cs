/*
 * Second sign-up step: edits the Username of the CreateUser received from SignUpFullName. On Next
 * it rejects a blank name, normalizes it, asks IUserManagementService whether it can be used, and
 * only when that returns null pushes SignUpEmailPassword with the same CreateUser.
 */
using ValtaVan.Models.Authentication;
using ValtaVan.UILibrary.Components.UI;
using ValtaVan.UILibrary.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ValtaVan.UILibrary.Components.Landing
{
    public class SignUpUsername : ComponentBase
    {
        [Inject]
        private ISignInStackService _signInStackService { get; set; }
        [Inject]
        private IUserManagementService _userManagementService { get; set; }

        [Parameter] public CreateUser CreateUser { get; set; }

        private string _errorMessage = null;

        /// <summary>
        /// SignUpEmailPassword's parameter has the same name, so this dictionary also feeds that
        /// page at the end of NextStep.
        /// </summary>
        public static Dictionary<string, object> GetParameters(CreateUser createUser) =>
            new Dictionary<string, object> { { nameof(CreateUser), createUser } };

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SignUpStep>(0);
            builder.AddAttribute(1, "OnBack", EventCallback.Factory.Create(this, BackStep));
            builder.AddAttribute(2, "ButtonName", "Next");
            builder.AddAttribute(3, "Title", "Pick a username");
            builder.AddAttribute(4, "Subtitle", "Friends find and follow you by your username.");
            builder.AddAttribute(5, "ErrorMessage", _errorMessage);
            builder.AddAttribute(6, "OnNext", EventCallback.Factory.Create(this, NextStep));
            builder.AddAttribute(7, "ChildContent", (RenderFragment)((builder2) =>
            {
                builder2.OpenComponent<LoginInput>(8);
                builder2.AddAttribute(9, "Placeholder", "Username");
                builder2.AddAttribute(10, "Id", "usernameInput");
                // As with the full name, NextStep itself does not enforce the 30-character limit.
                builder2.AddAttribute(11, "MaxLength", 30);
                builder2.AddAttribute(12, "InputValue", CreateUser.Username);
                builder2.AddAttribute(13, "InputValueChanged", EventCallback.Factory.Create<string>(this, (value) => { CreateUser.Username = value; }));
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
            if (string.IsNullOrWhiteSpace(CreateUser.Username))
            {
                _errorMessage = "Username cannot be empty. Enter a username.";
                return;
            }

            // Normalized before the lookup, so the checked name is the one later sent: "  Chef_Bo
            // " becomes "chef_bo". It is written back even when the check fails, so the input
            // shows the normalized text on the next render.
            CreateUser.Username = CreateUser.Username.Trim().ToLower();
            string result = await _userManagementService.UsernameExists(CreateUser.Username);
            // A non-null result is the error text to show; null lets sign-up continue.
            if (result != null)
            {
                _errorMessage = result;
                return;
            }

            _errorMessage = null;
            _signInStackService.PushPage<SignUpEmailPassword>(SignUpUsername.GetParameters(CreateUser));
        }
    }
}
