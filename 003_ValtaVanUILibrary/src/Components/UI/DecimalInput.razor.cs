/*
 * Limits a text input to decimal-number shapes and reports the parsed value to the parent. Each
 * keyup runs FilterInput, which drops the last typed character if the text no longer fits an
 * allowed shape, writes the result back to the bound string and raises InputValueChanged, treating
 * empty, "." and "0." as zero. Focusing the input selects its text through JS interop, using the
 * element's random id.
 */
using ValtaVan.UILibrary.Adapters;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Globalization;
using System.Text.RegularExpressions;

namespace ValtaVan.UILibrary.Components.UI;

public partial class DecimalInput
{
    [Parameter]
    public string? Label { get; set; }

    [Parameter]
    public string? LabelDescription { get; set; }

    [Parameter]
    public bool NoBorder { get; set; }

    [Parameter]
    public EventCallback<double> InputValueChanged { get; set; }

    [Parameter]
    public bool IsReadOnly { get; set; }

    [Parameter]
    public bool RoundCorners { get; set; }

    [Parameter]
    public bool DontUseContainer { get; set; }

    [Inject]
    private IJSRuntime _jsRuntime { get; set; } = null!;

    private string _inputString =  null!;
    private string _inputId = RandomStringGenerator.Create();

    /// <summary>
    /// A null value shows "0".
    /// </summary>
    internal void SetInput(double? input)
    {
        _inputString = input?.ToString(CultureInfo.InvariantCulture) ?? "0";
        StateHasChanged();
    }

    private double GetInputValue()
    {
        if (string.IsNullOrWhiteSpace(_inputString) || _inputString == "." || _inputString == "0.") return 0;

        return double.Parse(_inputString.Trim(), CultureInfo.InvariantCulture);
    }

    private async Task SelectInputText() => await JSAdapter.SelectInputText(_jsRuntime, _inputId);

    private async Task FilterInput()
    {
        string? filteredString = FilterForDecimalInput(_inputString);

        // The write-back happens before the zero substitution, so an empty or "." entry stays as
        // typed while 0 is still reported.
        _inputString = filteredString!;

        if (string.IsNullOrWhiteSpace(filteredString) ||
            filteredString == "." ||
            filteredString == "0.") filteredString = "0";

        if (double.TryParse(filteredString.Trim(), CultureInfo.InvariantCulture, out double result))
            await InputValueChanged.InvokeAsync(result);
    }

    private string? FilterForDecimalInput(string? num)
    {
        if (string.IsNullOrWhiteSpace(num)) return null;

        var regex = new Regex(@"(^\.[0-9]*$)|(^[0-9]\.$)|(^[1-9][0-9]*$)|(^0$)|(^[1-9][0-9]*\.[0-9]*$)|(^[0-9]\.[0-9]*$)|(^[1-9][0-9]*\.$)");

        // Only one trailing character is removed, e.g. "05" becomes "0" and "12.3." becomes
        // "12.3".
        if (!regex.IsMatch(num)) return num[..^1];

        return num;
    }
}
