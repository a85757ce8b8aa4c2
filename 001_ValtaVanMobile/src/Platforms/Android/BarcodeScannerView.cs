/*
 * An Android CoordinatorLayout subclass built from a context and a BarcodeScanner; its constructor
 * only calls the base constructor.
 */
using Android.Content;
using AndroidX.CoordinatorLayout.Widget;
using ValtaVan.Mobile.Controls;

namespace ValtaVan.Mobile.Platforms.Android;

public class BarcodeScannerView : CoordinatorLayout
{
    public BarcodeScannerView(Context context, BarcodeScanner barcodeScanner)
        : base(context)
    {
    }
}
