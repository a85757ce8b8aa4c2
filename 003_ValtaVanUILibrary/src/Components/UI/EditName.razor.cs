/*
 * A page for renaming an item, where the header's back action also submits the name. OnInitialized
 * seeds the editable text from Name, and the TextInput writes each change back to
 * _editNameModalName. SubmitEditNameModal checks the text, passes it to OnClose and pops the page
 * from IPageStackService. GetParameters builds the parameter set a caller needs to open this page
 * with a callback and a starting name.
 */
using ValtaVan.UILibrary.Components.UI.Header;
using ValtaVan.UILibrary.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ValtaVan.UILibrary.Components.UI
{
    public class EditName : ComponentBase
    {
        [Parameter] public string? Name { get; set; }
        [Parameter] public EventCallback<string?> OnClose { get; set; }

        [Inject] private IPageStackService _pageStackService { get; set; } = default!;

        private string? _editNameModalName;
        private string? _editNameModalErrorMessage;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<NavBackHeader>(0);
            builder.AddAttribute(1, "Title", "Edit name");
            builder.AddAttribute(2, "OnBack", EventCallback.Factory.Create(this, SubmitEditNameModal));
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(4, "div");
                content.AddAttribute(5, "style", "border-bottom: 1px solid var(--main-outline);");
                // The error banner appears only after a failed submit has set the message.
                if (_editNameModalErrorMessage != null)
                {
                    content.OpenElement(6, "div");
                    content.AddAttribute(7, "style", "padding: 10px 20px; margin: calc(15px + 3.5rem) 10px 0 10px; border-radius: 20px; background-color: var(--error); color: var(--error-text);");
                    content.AddContent(8, _editNameModalErrorMessage);
                    content.CloseElement();
                }
                content.AddMarkupContent(9, "<div style=\"font-size:var(--sm-text); color:grey; padding:10px;\">* Indicates required</div>\r\n        ");
                content.OpenComponent<TextInput>(10);
                content.AddAttribute(11, "Label", "Name *");
                content.AddAttribute(12, "Placeholder", "e.g. Apple Pie");
                content.AddAttribute(13, "Value", _editNameModalName);
                content.AddAttribute(14, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _editNameModalName = value; }));
                content.CloseComponent();
                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Name is copied only once. Later changes to the Name parameter don't overwrite text the
        /// user is already editing.
        /// </summary>
        protected override void OnInitialized()
        {
            _editNameModalName = Name;
        }

        /// <summary>
        /// The keys come from nameof, so they stay matched to the parameter property names that the
        /// renderer assigns values to by name.
        /// </summary>
        public static Dictionary<string, object> GetParameters(EventCallback<string?> onClose, string? name)
        {
            return new Dictionary<string, object>
            {
                [nameof(OnClose)] = onClose,
                [nameof(Name)] = name
            };
        }

        /// <summary>
        /// Example: a name of "   " fails IsNullOrWhiteSpace, so the method sets the error and
        /// returns without popping, and the user stays on the page and sees the banner. A name of
        /// "Pie" is passed to OnClose, if a handler is attached, and then PopPage leaves the page.
        /// </summary>
        private async Task SubmitEditNameModal()
        {
            if (string.IsNullOrWhiteSpace(_editNameModalName))
            {
                _editNameModalErrorMessage = "A name needs to be provided.";
                return;
            }

            if (OnClose.HasDelegate)
            {
                await OnClose.InvokeAsync(_editNameModalName);
            }

            _pageStackService.PopPage();
        }
    }
}
