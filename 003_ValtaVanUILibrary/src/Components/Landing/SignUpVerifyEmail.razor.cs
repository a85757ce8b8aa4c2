/*
 * Final sign-up screen with only a message and a back action; no button name or OnNext is passed
 * to SignUpStep.
 */
using ValtaVan.UILibrary.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ValtaVan.UILibrary.Components.Landing
{
    public class SignUpVerifyEmail : ComponentBase
    {
        [Inject]
        private ISignInStackService _signInStackService { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SignUpStep>(0);
            builder.AddAttribute(1, "OnBack", EventCallback.Factory.Create(this, BackStep));
            builder.AddAttribute(2, "Title", "Verify your email");
            builder.AddAttribute(3, "Subtitle", "Your account was created. Open the link in the email we sent you to verify it, then sign in. Sometimes the emails can end up in the junk or spam folder.");
            builder.CloseComponent();
        }

        private void BackStep()
        {
            // Resets the whole sign-in stack instead of popping, so back does not return to the
            // email step of an account already created.
            _signInStackService.ResetStack();
        }
    }
}
