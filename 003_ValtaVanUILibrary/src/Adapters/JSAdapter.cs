/*
 * Wraps calls into the library's JavaScript modules as extension methods on IJSRuntime and on JS
 * object references. Every method imports a module by path under ModulePath, then calls one
 * exported function. The scroll, click and nutrient-scroll helpers follow a three-call pattern:
 * Create returns a JS object reference, Setup registers a .NET callback object on it, and Dispose
 * unhooks it, so callers keep that reference between the calls. The image helpers chain the same
 * way: ResizeImageAsync returns a Blob reference that GetBlobUrlAsync and GetFileStreamAsync take.
 */
using Microsoft.AspNetCore.Components;
using System.IO;
using Microsoft.JSInterop;

namespace ValtaVan.UILibrary.Adapters
{
    public static class JSAdapter
    {
        /// <summary>
        /// Static web asset path of the ValtaVan.UILibrary package; module names are appended as
        /// is, so "scroll.js" becomes "./_content/ValtaVan.UILibrary/js/scroll.js".
        /// </summary>
        private const string ModulePath = "./_content/ValtaVan.UILibrary/js/";
        /// <summary>
        /// 10 * 1024 * 1024 = 10,485,760 bytes; GetFileStreamAsync passes it as the read limit, so
        /// a longer Blob makes the read throw instead of loading it whole.
        /// </summary>
        private const long MaxImageSize = 10 * 1024 * 1024;

        private static ValueTask<IJSObjectReference> ImportAsync(IJSRuntime jsRuntime, string module)
        {
            // Uses the browser's dynamic import(); a path imported before resolves to the module
            // already loaded, so the repeated imports below do not reload the script.
            return jsRuntime.InvokeAsync<IJSObjectReference>("import", ModulePath + module);
        }

        public static async Task<IJSObjectReference> CreateScrollModule(this IJSRuntime jsRuntime, string loaderId, string feedId)
        {
            var module = await ImportAsync(jsRuntime, "scroll.js");
            // The module's factory builds an object for these two element ids; the methods taking
            // an IJSObjectReference below call into that object, not into the module.
            return await module.InvokeAsync<IJSObjectReference>("createScrollModule", loaderId, feedId);
        }

        public static async Task SetupScrollHandler<T>(this IJSObjectReference scrollModule, DotNetObjectReference<T> jsRef) where T : class
        {
            // jsRef lets the script call back into the .NET object; it must stay undisposed while
            // the handler is set.
            await scrollModule.InvokeVoidAsync("setupScrollHandler", jsRef);
        }

        public static async Task DisposeScrollHandler(this IJSObjectReference scrollModule)
        {
            await scrollModule.InvokeVoidAsync("disposeScrollHandler");
        }

        public static async Task<IJSObjectReference> CreateClickModule(this IJSRuntime jsRuntime)
        {
            var module = await ImportAsync(jsRuntime, "click.js");
            return await module.InvokeAsync<IJSObjectReference>("createClickModule");
        }

        public static async Task SetupClickDocumentHandler<T>(this IJSObjectReference clickModule, DotNetObjectReference<T> jsRef) where T : class
        {
            await clickModule.InvokeVoidAsync("setupClickDocumentHandler", jsRef);
        }

        /// <summary>
        /// Returns the script's answer for this dropdown; the ElementReference reaches JavaScript
        /// as the DOM element it refers to.
        /// </summary>
        public static async Task<bool> IsBodyClick(this IJSObjectReference clickModule, ElementReference dropdown)
        {
            return await clickModule.InvokeAsync<bool>("isBodyClick", dropdown);
        }

        public static async Task DisposeClickDocumentHandler(this IJSObjectReference clickModule)
        {
            await clickModule.InvokeVoidAsync("disposeClickDocumentHandler");
        }

        public static async Task<IJSObjectReference> CreateNutrientScrollModule(this IJSRuntime jsRuntime, string parentId, string macrosId, string othersId, string microsId)
        {
            var module = await ImportAsync(jsRuntime, "nutrientScroll.js");
            return await module.InvokeAsync<IJSObjectReference>("createNutrientScrollModule", parentId, macrosId, othersId, microsId);
        }

        public static async Task ScrollNutritionHeaderInitial(this IJSObjectReference nutrientScrollModule, string elementId)
        {
            await nutrientScrollModule.InvokeVoidAsync("scrollNutritionHeaderInitial", elementId);
        }

        public static async Task SetupNutritionScrollHandler<T>(this IJSObjectReference nutrientScrollModule, DotNetObjectReference<T> jsRef) where T : class
        {
            await nutrientScrollModule.InvokeVoidAsync("setupNutritionScrollHandler", jsRef);
        }

        public static async Task DisposeNutritionScrollHandler(this IJSObjectReference nutrientScrollModule)
        {
            await nutrientScrollModule.InvokeVoidAsync("disposeNutritionScrollHandler");
        }

        public static async Task ScrollToLeft(this IJSRuntime jsRuntime, ElementReference element)
        {
            var module = await ImportAsync(jsRuntime, "elements.js");
            await module.InvokeVoidAsync("scrollToLeft", element);
        }

        public static async Task SelectInputText(this IJSRuntime jsRuntime, string inputId)
        {
            var module = await ImportAsync(jsRuntime, "elements.js");
            await module.InvokeVoidAsync("selectInputText", inputId);
        }

        public static async Task ClickFileInput(this IJSRuntime jsRuntime, string inputId)
        {
            var module = await ImportAsync(jsRuntime, "elements.js");
            await module.InvokeVoidAsync("clickFileInput", inputId);
        }

        // A downscaled JPEG Blob of the file chosen in the input, or null when none is chosen.
        public static async Task<IJSObjectReference> ResizeImageAsync(this IJSRuntime jsRuntime, string inputId, bool isThumbnail)
        {
            var module = await ImportAsync(jsRuntime, "images.js");
            return await module.InvokeAsync<IJSObjectReference>("resizeImage", inputId, isThumbnail);
        }

        public static async Task<string> GetBlobUrlAsync(this IJSRuntime jsRuntime, IJSObjectReference blob)
        {
            var module = await ImportAsync(jsRuntime, "images.js");
            return await module.InvokeAsync<string>("getBlobUrl", blob);
        }

        public static async Task<Stream> GetFileStreamAsync(this IJSRuntime jsRuntime, IJSObjectReference blob)
        {
            var module = await ImportAsync(jsRuntime, "images.js");
            // The Blob comes back as a stream reference, so its bytes are read through a stream
            // instead of arriving in one JSON result.
            var streamReference = await module.InvokeAsync<IJSStreamReference>("getFileStream", blob);
            return await streamReference.OpenReadStreamAsync(MaxImageSize);
        }
    }
}
