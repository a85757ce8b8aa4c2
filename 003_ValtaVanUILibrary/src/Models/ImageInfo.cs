/*
 * Pairs a JavaScript object reference for an image blob with its URL and file name.
 */
using Microsoft.JSInterop;

namespace ValtaVan.UILibrary.Models
{
    public class ImageInfo
    {
        public IJSObjectReference Blob { get; set; }
        public string BlobUrl { get; set; }
        public string FileName { get; set; }
        public ImageInfo()
        {
                
        }
    }
}
