// Picture selection for JSAdapter: the chosen file is downscaled in the page, shown through a blob URL
// and sent to .NET as a stream only when it is uploaded.

const thumbnailSize = 256;
const imageSize = 1024;
const jpegQuality = 0.85;

// A JPEG Blob of the file chosen in the input, no larger than the size on either side, or null
// when no file is chosen.
export async function resizeImage(inputId, isThumbnail) {
    const file = document.getElementById(inputId)?.files?.[0];

    if (!file) return null;

    const bitmap = await createImageBitmap(file);
    const maxSize = isThumbnail ? thumbnailSize : imageSize;
    const scale = Math.min(1, maxSize / Math.max(bitmap.width, bitmap.height));

    const canvas = document.createElement('canvas');
    canvas.width = Math.max(1, Math.round(bitmap.width * scale));
    canvas.height = Math.max(1, Math.round(bitmap.height * scale));

    const context = canvas.getContext('2d');
    // JPEG has no transparency: transparent parts turn white instead of black.
    context.fillStyle = '#fff';
    context.fillRect(0, 0, canvas.width, canvas.height);
    context.drawImage(bitmap, 0, 0, canvas.width, canvas.height);
    bitmap.close();

    return await new Promise((resolve, reject) => canvas.toBlob(
        blob => blob ? resolve(blob) : reject(new Error('The image could not be encoded.')),
        'image/jpeg',
        jpegQuality));
}

export function getBlobUrl(blob) {
    return URL.createObjectURL(blob);
}

// Blazor opens a returned Blob as the IJSStreamReference that .NET reads the bytes from.
export function getFileStream(blob) {
    return blob;
}
