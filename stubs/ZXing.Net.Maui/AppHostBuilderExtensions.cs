// Stand-in for the ZXing.Net.Maui package (camera barcode reader); not the real library.
using Microsoft.Maui.Hosting;

namespace ZXing.Net.Maui.Controls;

public static class AppHostBuilderExtensions
{
    public static MauiAppBuilder UseBarcodeReader(this MauiAppBuilder builder) => builder;
}
