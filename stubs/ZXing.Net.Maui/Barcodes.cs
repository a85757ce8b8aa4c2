// Stand-in for the ZXing.Net.Maui package (camera barcode reader); not the real library.
namespace ZXing.Net.Maui;

[Flags]
public enum BarcodeFormats
{
    None = 0,
    UpcA = 1,
    UpcE = 2,
    Ean8 = 4,
    Ean13 = 8,
    Code39 = 16,
    Code128 = 32,
    QrCode = 64,
    /// <summary>
    /// Seven formats only; the real library's enum also has Aztec, DataMatrix and more.
    /// </summary>
    All = UpcA | UpcE | Ean8 | Ean13 | Code39 | Code128 | QrCode
}

public class BarcodeReaderOptions
{
    public BarcodeFormats Formats { get; set; } = BarcodeFormats.All;

    public bool AutoRotate { get; set; }

    public bool Multiple { get; set; }
}

public class BarcodeResult
{
    public BarcodeResult(string value)
    {
        Value = value;
    }

    public string Value { get; }
}

public class BarcodeDetectionEventArgs : EventArgs
{
    public BarcodeDetectionEventArgs(BarcodeResult[] results)
    {
        Results = results;
    }

    public BarcodeResult[] Results { get; }
}
