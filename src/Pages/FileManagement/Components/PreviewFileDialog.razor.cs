/*
 * A dialog that shows a preview of one file from the name and URL its caller passes in. Closing it
 * cancels the dialog, so the caller receives a cancelled result rather than a value.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;
using Ixtetor.Vcp.UI.Navigation;
using Ixtetor.FileManagement.Localization;
using Ixtetor.FileManagement.Directories;

namespace Ixtetor.FileManagement.Blazor.MudBlazor.Pages.FileManagement.Components;

public partial class PreviewFileDialog
{
    [Inject]
    private IStringLocalizer<FileManagementResource> L { get; set; } = null!;

    [CascadingParameter]
    private IMudDialogInstance MudDialog { get; set; } = null!;

    [Parameter]
    public string? FileName { get; set; }

    [Parameter]
    public string? PreviewUrl { get; set; }

    private void Close()
    {
        MudDialog.Cancel();
    }
}
