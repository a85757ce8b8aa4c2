/*
 * A barcode scanner view whose camera work is done by a platform handler. BarcodeDetectionAction
 * is a bindable async callback that takes a string. Each public method both raises a C# event and
 * sends the handler a command with the same name, so event listeners and the handler both receive
 * it; when no handler is attached, only the event fires.
 */
namespace ValtaVan.Mobile.Controls;

public class BarcodeScanner : View
{
    public static readonly BindableProperty BarcodeDetectionActionProperty = BindableProperty.Create(
        nameof(BarcodeDetectionAction),
        typeof(Func<string, Task>),
        typeof(BarcodeScanner));

    public Func<string, Task> BarcodeDetectionAction
    {
        get => (Func<string, Task>)GetValue(BarcodeDetectionActionProperty);
        set => SetValue(BarcodeDetectionActionProperty, value);
    }

    public event EventHandler ToggleTorchRequested;
    public event EventHandler TurnTorchOffRequested;
    public event EventHandler CleanUpCameraResourcesRequested;

    public void ToggleTorch()
    {
        ToggleTorchRequested?.Invoke(this, EventArgs.Empty);
        Handler?.Invoke("ToggleTorchRequested");
    }

    public void TurnTorchOff()
    {
        TurnTorchOffRequested?.Invoke(this, EventArgs.Empty);
        Handler?.Invoke("TurnTorchOffRequested");
    }

    public void CleanUpCameraResources()
    {
        CleanUpCameraResourcesRequested?.Invoke(this, EventArgs.Empty);
        Handler?.Invoke("CleanUpCameraResourcesRequested");
    }
}
