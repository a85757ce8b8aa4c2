/*
 * First sign-up step: creates the CreateUser object that the later steps share and asks for the
 * full name. On Next it rejects a blank name, trims it and pushes SignUpUsername with that same
 * object as its parameter.
 */
using ValtaVan.Models.Authentication;
using ValtaVan.UILibrary.Components.UI;
using ValtaVan.UILibrary.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ValtaVan.UILibrary.Components.Landing
{
    public class SignUpFullName : ComponentBase
    {
        [Inject]
        private ISignInStackService _signInStackService { get; set; }

        /// <summary>
        /// One instance per component; the later pages receive this reference, so their edits
        /// change this same object.
        /// </summary>
        private readonly CreateUser _createUser = new CreateUser();
        private string _errorMessage = null;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SignUpStep>(0);
            builder.AddAttribute(1, "OnBack", EventCallback.Factory.Create(this, BackStep));
            builder.AddAttribute(2, "ButtonName", "Next");
            builder.AddAttribute(3, "Title", "What's your name?");
            builder.AddAttribute(4, "Subtitle", "This is the name other users will see.");
            builder.AddAttribute(5, "ErrorMessage", _errorMessage);
            builder.AddAttribute(6, "OnNext", EventCallback.Factory.Create(this, NextStep));
            builder.AddAttribute(7, "ChildContent", (RenderFragment)((builder2) =>
            {
                builder2.OpenComponent<LoginInput>(8);
                builder2.AddAttribute(9, "Placeholder", "Full name");
                builder2.AddAttribute(10, "Id", "fullNameInput");
                // NextStep does not check length; any limit of 50 comes from how LoginInput uses
                // MaxLength.
                builder2.AddAttribute(11, "MaxLength", 50);
                builder2.AddAttribute(12, "InputValue", _createUser.FullName);
                builder2.AddAttribute(13, "InputValueChanged", EventCallback.Factory.Create<string>(this, (value) => { _createUser.FullName = value; }));
                builder2.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BackStep()
        {
            _signInStackService.PopPage();
        }

        private void NextStep()
        {
            // Whitespace-only text such as "   " counts as empty.
            if (string.IsNullOrWhiteSpace(_createUser.FullName))
            {
                _errorMessage = "Name cannot be empty. Enter your name.";
                return;
            }

            _errorMessage = null;
            // Trim drops outer spaces only: "  ab cd  " becomes "ab cd".
            _createUser.FullName = _createUser.FullName.Trim();
            // GetParameters keys the object by nameof(CreateUser), the name of SignUpUsername's
            // parameter.
            _signInStackService.PushPage<SignUpUsername>(SignUpUsername.GetParameters(_createUser));
        }
    }
}
