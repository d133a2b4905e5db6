using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;
using Ixtetor.FileManagement.Directories;
using Ixtetor.FileManagement.Localization;

namespace Ixtetor.FileManagement.Blazor.MudBlazor.Pages.FileManagement.Components;

/// <summary>
/// Dialog that asks for a new folder's name. It closes with a CreateDirectoryInput under ParentId
/// only after the form validates, or with a cancel result from the Cancel button.
/// </summary>
public partial class CreateDirectoryDialog
{
    [Inject]
    private IStringLocalizer<FileManagementResource> L { get; set; } = null!;

    [CascadingParameter]
    private IMudDialogInstance MudDialog { get; set; } = null!;

    [Parameter]
    public Guid? ParentId { get; set; }

    private MudForm _form = null!;
    private string _name = string.Empty;

    private void Cancel()
    {
        MudDialog.Cancel();
    }

    private async Task SubmitAsync()
    {
        await _form.ValidateAsync().ConfigureAwait(false);

        if (_form.IsValid)
        {
            MudDialog.Close(DialogResult.Ok(new CreateDirectoryInput { Name = _name, ParentId = ParentId }));
        }
    }
}
