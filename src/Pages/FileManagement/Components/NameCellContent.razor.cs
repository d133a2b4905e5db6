using Microsoft.AspNetCore.Components;
using Ixtetor.FileManagement.Blazor.MudBlazor.Pages.FileManagement;
using Ixtetor.FileManagement.Directories;

namespace Ixtetor.FileManagement.Blazor.MudBlazor.Pages.FileManagement.Components;

public partial class NameCellContent
{
    /// <summary>
    /// Gets or sets the directory content item.
    /// </summary>
    [Parameter, EditorRequired]
    public DirectoryContentDto Item { get; set; } = null!;

    /// <summary>
    /// Gets or sets the file type icon SVG path.
    /// </summary>
    [Parameter, EditorRequired]
    public string FileIcon { get; set; } = null!;

    /// <summary>
    /// Gets or sets whether the user has file share permission (shows download link for file).
    /// </summary>
    [Parameter]
    public bool HasFileSharePermission { get; set; }

    /// <summary>
    /// Callback when folder is clicked to navigate into it.
    /// </summary>
    [Parameter]
    public EventCallback<DirectoryContentDto> OnOpenFolder { get; set; }

    /// <summary>
    /// Callback when download is requested.
    /// </summary>
    [Parameter]
    public EventCallback<DirectoryContentDto> OnDownload { get; set; }

    /// <summary>
    /// Clicking a folder name asks the parent to open the folder. The parent appends it to the
    /// route and reloads the grid.
    /// </summary>
    private async Task OnFolderClickedAsync()
    {
        await OnOpenFolder.InvokeAsync(Item);
    }

    /// <summary>
    /// Downloading is left to the parent, which gets a download token and navigates to the download
    /// endpoint.
    /// </summary>
    private async Task OnDownloadClickedAsync()
    {
        await OnDownload.InvokeAsync(Item);
    }
}
