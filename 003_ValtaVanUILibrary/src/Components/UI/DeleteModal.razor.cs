/*
 * Holds the id of the item to delete from OpenAsync until Delete is clicked, then passes it to
 * OnClickDelete while the buttons show loading, and hides the dialog only after that callback
 * finishes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

namespace ValtaVan.UILibrary.Components.UI;

public partial class DeleteModal
{
    [Parameter]
    public EventCallback<string?> OnClickDelete { get; set; }

    internal async Task OpenAsync(string? idToDelete)
    {
        _idToDelete = idToDelete;
        _isLoading = false;
        _isVisable = true;
        await InvokeAsync(StateHasChanged);
    }

    internal void Close() => _isVisable = false;

    private async Task OnDeleteAsync()
    {
        _isLoading = true;

        await OnClickDelete.InvokeAsync(_idToDelete);

        Close();

        _isLoading = false;
    }

    private bool _isLoading;
    private bool _isVisable;
    private string? _idToDelete;
}
