using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using MudBlazor;
using Ixtetor.FileManagement.Directories;
using Ixtetor.FileManagement.Files;

namespace Ixtetor.FileManagement.Blazor.MudBlazor.Pages.FileManagement.Components;

/// <summary>
/// Dialog that uploads the picked files into DirectoryId and then closes with an Ok result. A
/// refusal is shown and the dialog stays open.
/// </summary>
public partial class UploadFilesDialog
{
    [CascadingParameter]
    private IMudDialogInstance MudDialog { get; set; } = null!;

    [Parameter]
    public Guid? DirectoryId { get; set; }

    [Parameter]
    public IFileDescriptorAppService FileDescriptorAppService { get; set; } = null!;

    [Parameter]
    public DirectoryContentRequestInput DirectoryContentRequestInput { get; set; } = null!;

    private IReadOnlyList<IBrowserFile>? _files;

    private bool _uploaded;

    /// <summary>
    /// Files saved before a refusal are on the server, so the dialog then closes with Ok for the
    /// page to refresh.
    /// </summary>
    private void Cancel()
    {
        if (_uploaded)
        {
            MudDialog.Close(DialogResult.Ok(true));
            return;
        }

        MudDialog.Cancel();
    }

    private async Task UploadAsync()
    {
        try
        {
            await AuthorizationService.CheckAsync("FileManagement.FileDescriptor.Create");

            foreach (var file in _files!)
            {
                using var content = new MemoryStream();
                await using (var stream = file.OpenReadStream(long.MaxValue))
                {
                    await stream.CopyToAsync(content);
                }

                await FileDescriptorAppService.UploadAsync(DirectoryId, file.Name, file.ContentType, content.ToArray());
                _uploaded = true;
            }

            MudDialog.Close(DialogResult.Ok(true));
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }
}
