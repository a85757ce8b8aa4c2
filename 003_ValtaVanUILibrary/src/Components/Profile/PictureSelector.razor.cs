/*
 * Lets the user pick, resize and preview an image, and then hands the result to the caller through
 * OnClose. On start it hides the navigation, copies ImageId and DeepSave, and probes the current
 * image URL with an HTTP GET to decide whether there is an existing image to preview.
 * HandleFileInput asks the JS side to resize the chosen file into a blob and builds a blob URL for
 * the preview. CloseAsync pops this page and then reports null if nothing changed; otherwise it
 * reports an ImageInfo, uploading it first when deep save is on.
 */
namespace ValtaVan.UILibrary.Components.Profile
{
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.JSInterop;

    using ValtaVan.UILibrary.Adapters;
    using ValtaVan.UILibrary.Components.MainLayout;
    using ValtaVan.UILibrary.Components.UI;
    using ValtaVan.UILibrary.Models;
    using ValtaVan.UILibrary.Services.Interfaces;

    using System.Net.Http;
    using ValtaVan.Models.Extensions;

    public partial class PictureSelector : ComponentBase
    {
        [CascadingParameter] public MainLayoutWeb MainLayout { get; set; } = null!;

        [Parameter] public EventCallback<ImageInfo?> OnClose { get; set; } = new();
        [Parameter] public bool IsThumbnail { get; set; } = false;
        [Parameter] public bool HideCircle { get; set; } = false;
        [Parameter] public string? FileInputId { get; set; }
        [Parameter] public bool DeepSave { get; set; } = false;
        [Parameter] public string ImageId { get; set; } = null!;
        [Inject] private IJSRuntime _jsRuntime { get; set; } = null!;
        [Inject] private HttpClient _httpClient { get; set; } = null!;
        [Inject] private IPageStackService _pageStackService { get; set; } = null!;

        private bool _isLoading = true;
        private string? _errorMessage;
        /// <summary>
        /// Copied once at init, so a later change to the DeepSave parameter does not alter the save
        /// mode in effect.
        /// </summary>
        private bool _deepSave;

        private bool _isChanged = false;
        private string? _imageId;
        private string? _imageUrl;
        private IJSObjectReference? _blob;

        protected override async Task OnInitializedAsync()
        {
            MainLayout.ShowNav = false;

            _imageId = ImageId;
            _deepSave = DeepSave;

            var url = _imageId.ToImageUrl();
            using var response = await _httpClient.GetAsync(url);

            // The GET only checks that the image exists; a failing status leaves _imageUrl null,
            // so no old image is previewed.
            _imageUrl = response.IsSuccessStatusCode ? url : null;
            _errorMessage = null;
            _isChanged = false;

            _isLoading = false;
        }

        public static Dictionary<string, object?> GetParameters(
            EventCallback<ImageInfo> onClose,
            bool isThumbnail,
            bool hideCircle,
            string? fileInputId,
            bool deepSave,
            string imageId) =>
            new()
            {
                { nameof(OnClose), onClose },
                { nameof(IsThumbnail), isThumbnail },
                { nameof(HideCircle), hideCircle },
                { nameof(FileInputId), fileInputId },
                { nameof(DeepSave), deepSave },
                { nameof(ImageId), imageId }
            };

        /// <summary>
        /// Takes its dependencies as arguments, so it can be called without an instance. The JS
        /// blob is streamed into a multipart field "File" whose file name is FileName plus ".jpg",
        /// e.g. "abc" gives "abc.jpg".
        /// </summary>
        public async static Task<bool> SaveToBlobAsync(
            ImageInfo imageInfo,
            IJSRuntime jsRuntime,
            HttpClient httpClient)
        {
            using var stream = await JSAdapter.GetFileStreamAsync(jsRuntime, imageInfo.Blob);
            using var content = new MultipartFormDataContent
            {
                { new StreamContent(stream), "File", imageInfo.FileName + ".jpg" }
            };

            using var response = await httpClient.PostAsync("api/uploadimage", content);
            if (!response.IsSuccessStatusCode)
            {
                return false;
            }

            // Reached only after a successful upload; a failed post returns false without touching
            // the cache.
            imageInfo.FileName.RenewCache();
            return true;
        }

        private async Task<bool> SaveToBlobAsync(ImageInfo imageInfo)
            => await SaveToBlobAsync(imageInfo, _jsRuntime, _httpClient);

        private async Task HandleFileInput(ChangeEventArgs e)
        {
            _isLoading = true;
            // Falls back to the element id "fileInput" when FileInputId is null. A null blob means
            // no image came back, so the current preview and change flag stay as they were.
            _blob = await JSAdapter
                .ResizeImageAsync(_jsRuntime, FileInputId ?? "fileInput", IsThumbnail);

            if (_blob == null)
            {
                _isLoading = false;
                return;
            }

            _isChanged = true;
            _imageUrl = await JSAdapter.GetBlobUrlAsync(_jsRuntime, _blob);
            // The error message is cleared only when a preview URL was actually obtained.
            if (_imageUrl != null)
            {
                _errorMessage = null;
            }

            _isLoading = false;
        }

        private async Task BrowseClick()
        {
            await Task.Delay(10);
            await JSAdapter.ClickFileInput(_jsRuntime, FileInputId ?? "fileInput");
        }

        private async Task CloseAsync()
        {
            // The page is popped before OnClose runs, so the caller gets the result after this
            // page has left the stack.
            _pageStackService.PopPage();

            if (!_isChanged)
            {
                await OnClose.InvokeAsync(null);
                return;
            }

            // FileName reuses the original image id, so a deep save uploads under the same name as
            // the existing image.
            var imageInfo = new ImageInfo { Blob = _blob, BlobUrl = _imageUrl, FileName = _imageId };

            if (_deepSave)
            {
                _isLoading = true;
                if (!await SaveToBlobAsync(imageInfo))
                {
                    // A failed upload is reported as null, the same value as closing without
                    // changes.
                    imageInfo = null;
                }
                _isLoading = false;
            }

            await OnClose.InvokeAsync(imageInfo);
        }
    }
}
