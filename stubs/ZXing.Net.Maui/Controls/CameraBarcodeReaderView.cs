// Stand-in for the ZXing.Net.Maui package (camera barcode reader); not the real library.
// The camera is a device: it "sees" the barcode that the person running the app supplies in the
// setting VALTAVAN_CAMERA_BARCODE (the barcode itself, or the path of a file holding it).
using Microsoft.Maui.Controls;

namespace ZXing.Net.Maui.Controls;

/// <summary>While detecting and shown in a window, reports the supplied barcode once, shortly after
/// detection starts, from a background thread as a camera does; with no barcode supplied it reports nothing.</summary>
public class CameraBarcodeReaderView : View
{
    public const string BarcodeSetting = "VALTAVAN_CAMERA_BARCODE";

    private static readonly TimeSpan FocusDelay = TimeSpan.FromSeconds(1.5);

    private bool _isDetecting = true;
    private CancellationTokenSource? _looking;

    public CameraBarcodeReaderView()
    {
        PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(Window))
            {
                UpdateCamera();
            }
        };
    }

    public event EventHandler<BarcodeDetectionEventArgs>? BarcodesDetected;

    public BarcodeReaderOptions Options { get; set; } = new();

    public bool IsTorchOn { get; set; }

    public bool IsDetecting
    {
        get => _isDetecting;
        set
        {
            _isDetecting = value;
            UpdateCamera();
        }
    }

    private void UpdateCamera()
    {
        var shouldLook = _isDetecting && Window != null;
        if (shouldLook == (_looking != null))
        {
            return;
        }

        _looking?.Cancel();
        _looking = shouldLook ? new CancellationTokenSource() : null;
        if (_looking != null)
        {
            _ = LookAsync(_looking.Token);
        }
    }

    private async Task LookAsync(CancellationToken token)
    {
        var barcode = ReadSuppliedBarcode();
        if (string.IsNullOrEmpty(barcode))
        {
            return;
        }

        try
        {
            await Task.Delay(FocusDelay, token).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        BarcodesDetected?.Invoke(this, new BarcodeDetectionEventArgs([new BarcodeResult(barcode)]));
    }

    private static string? ReadSuppliedBarcode()
    {
        var setting = Environment.GetEnvironmentVariable(BarcodeSetting)?.Trim();
        return !string.IsNullOrEmpty(setting) && File.Exists(setting) ? File.ReadAllText(setting).Trim() : setting;
    }
}
