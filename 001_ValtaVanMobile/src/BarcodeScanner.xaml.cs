/*
 * Shows a ZXing camera barcode reader behind the page's XAML controls and returns one value
 * through an async callback supplied by the caller. A scan, a manual search or a cancel each turn
 * off the torch and detection first. Then, on the dispatcher, the code pops the top modal page
 * from the main page and awaits the callback. A scan passes the first decoded value, a search
 * passes the entry text, and a cancel passes null.
 */
using Microsoft.Maui.Controls.Xaml;
using System.Diagnostics.CodeAnalysis;

namespace ValtaVan.Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ExcludeFromCodeCoverage(Justification = "Waiting on MAUI Ui Testing for this thing.")]
    public partial class BarcodeScanner : ContentPage
    {
        private Func<string, Task> _onBarcodeDetectedAsync;

        /// <summary>
        /// Built in code rather than XAML, then inserted at index 0 of mainGrid so that the
        /// controls added after it draw on top of it.
        /// </summary>
        ZXing.Net.Maui.Controls.CameraBarcodeReaderView androidBarcodeView;
        /// <summary>
        /// Renders the Barcode Scanner
        /// </summary>
        /// <param name="onBarcodeDetected">A function to be performed when a barcode is detected</param>
        public BarcodeScanner(Func<string, Task> onBarcodeDetected)
        {
            InitializeComponent();

            _onBarcodeDetectedAsync = onBarcodeDetected;

            androidBarcodeView = new ZXing.Net.Maui.Controls.CameraBarcodeReaderView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Options = new ZXing.Net.Maui.BarcodeReaderOptions
                {
                    Formats = ZXing.Net.Maui.BarcodeFormats.All,
                    AutoRotate = true,
                    Multiple = true
                }
            };
            Grid.SetRow(androidBarcodeView, 0);
            // Starting at row 0 and spanning three rows puts the camera view behind the rows that
            // hold the other controls.
            Grid.SetRowSpan(androidBarcodeView, 3);
            androidBarcodeView.BarcodesDetected += AndroidBarcodesDetected;

            mainGrid.Children.Insert(0, androidBarcodeView);

            btnTorch.Padding = new Thickness(10,10);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected async void AndroidBarcodesDetected(object sender, ZXing.Net.Maui.BarcodeDetectionEventArgs e)
        {
            // Detection is switched off after the first hit, so any events still arriving return
            // here instead of popping the page and calling back again.
            if (!androidBarcodeView.IsDetecting)
            {
                return;
            }

            androidBarcodeView.IsTorchOn = false;
            androidBarcodeView.IsDetecting = false;

            // Only the first result is used, even though Multiple is enabled.
            await Dispatcher.DispatchAsync(() => NotifyUIThreadBarcodeDetected(e.Results[0].Value));
        }

        protected async Task NotifyUIThreadBarcodeDetected(string barcode)
        {
            var currentPage = Application.Current.MainPage;
            // This pops whatever modal page is on top of the main page's stack. The callback runs
            // only after that pop completes.
            await currentPage.Navigation.PopModalAsync();

            await _onBarcodeDetectedAsync(barcode);
        }

        protected async void Cancel_Clicked(object sender, EventArgs e)
        {
            androidBarcodeView.IsTorchOn = false;
            androidBarcodeView.IsDetecting = false;

            // Cancel reports null, which the callback can tell apart from the empty string that
            // the manual search may send.
            await Dispatcher.DispatchAsync(() => NotifyUIThreadBarcodeDetected(null));
        }

        protected async void SearchButton_Clicked(object sender, EventArgs e)
        {
            androidBarcodeView.IsTorchOn = false;
            androidBarcodeView.IsDetecting = false;

            await Dispatcher.DispatchAsync(() => NotifyUIThreadBarcodeDetected(etyManual.Text ?? string.Empty));
        }

        protected void OnInput(object sender, TextChangedEventArgs e)
        {
            // The search button stays visible only while the entry holds at least one character.
            if (etyManual.Text.Length > 0) { btnSearchManual.IsVisible = true; }
            else { btnSearchManual.IsVisible = false; }
        }

        private void TorchButton_Clicked(object sender, EventArgs e)
        {
            androidBarcodeView.IsTorchOn = !androidBarcodeView.IsTorchOn;
        }
    }
}
