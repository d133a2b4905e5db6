using Microsoft.AspNetCore.Components;
using MudBlazor;
using Ixtetor.FileManagement.Blazor.MudBlazor.Pages.FileManagement;
using Ixtetor.FileManagement.Directories;
using Ixtetor.Vcp.Application.Dtos;

namespace Ixtetor.FileManagement.Blazor.MudBlazor.Pages.FileManagement.Components;

public partial class ActionsCellContent
{
    /// <summary>
    /// These constants hold SVG markup that is passed straight to MudBlazor icon parameters.
    /// GetFileIcon returns them by file type.
    /// </summary>
    private const string CreateFileIcon = Icons.Material.Filled.AudioFile;
    private const string DirectoryIcon = Icons.Material.Filled.Folder;
    private const string ImageIcon = Icons.Material.Filled.Image;
    private const string AudioIcon = Icons.Material.Filled.AudioFile;
    private const string VideoIcon = Icons.Material.Filled.VideoFile;
    private const string CompressedIcon = Icons.Material.Filled.FolderZip;
    private const string TextIcon = Icons.Material.Filled.TextSnippet;
    private const string CodeIcon = Icons.Material.Filled.Code;
    private const string FileIcon = Icons.Material.Filled.InsertDriveFile;
    /// <summary>
    /// Gets or sets the descriptor item.
    /// </summary>
    [Parameter, EditorRequired]
    public DirectoryContentDto Item { get; set; } = null!;

    /// <summary>
    /// Gets or sets whether this item can be previewed.
    /// </summary>
    [Parameter]
    public bool CanPreview { get; set; }

    /// <summary>
    /// Gets or sets whether the user has file share permission.
    /// </summary>
    [Parameter]
    public bool HasFileSharePermission { get; set; }

    /// <summary>
    /// Gets or sets whether the user has directory update permission.
    /// </summary>
    [Parameter]
    public bool HasDirectoryUpdatePermission { get; set; }

    /// <summary>
    /// Gets or sets whether the user has file update permission.
    /// </summary>
    [Parameter]
    public bool HasFileUpdatePermission { get; set; }

    /// <summary>
    /// Gets or sets whether the user has directory delete permission.
    /// </summary>
    [Parameter]
    public bool HasDirectoryDeletePermission { get; set; }

    /// <summary>
    /// Gets or sets whether the user has file delete permission.
    /// </summary>
    [Parameter]
    public bool HasFileDeletePermission { get; set; }

    /// <summary>
    /// Callback when open/preview is requested.
    /// </summary>
    [Parameter]
    public EventCallback<DirectoryContentDto> OnOpen { get; set; }

    /// <summary>
    /// Callback when preview is requested.
    /// </summary>
    [Parameter]
    public EventCallback<DirectoryContentDto> OnPreview { get; set; }

    /// <summary>
    /// Callback when download is requested.
    /// </summary>
    [Parameter]
    public EventCallback<DirectoryContentDto> OnDownload { get; set; }

    /// <summary>
    /// Callback when share is requested.
    /// </summary>
    [Parameter]
    public EventCallback<DirectoryContentDto> OnShare { get; set; }

    /// <summary>
    /// Callback when rename is requested.
    /// </summary>
    [Parameter]
    public EventCallback<DirectoryContentDto> OnRename { get; set; }

    /// <summary>
    /// Callback when move is requested.
    /// </summary>
    [Parameter]
    public EventCallback<DirectoryContentDto> OnMove { get; set; }

    /// <summary>
    /// Callback when delete is requested.
    /// </summary>
    [Parameter]
    public EventCallback<DirectoryContentDto> OnDelete { get; set; }

    /// <summary>
    /// Maps a row to its icon markup. Folders always get the directory icon, whatever their name.
    /// </summary>
    protected virtual string GetFileIcon(DirectoryContentDto content)
    {
        if (content.IsDirectory)
        {
            return DirectoryIcon;
        }

        // The extension is lowercased, so "PHOTO.JPG" and "photo.jpg" both match ".jpg". A name
        // with no extension yields an empty string, and a null result from a null name also falls
        // through to the default icon.
        var extension = Path.GetExtension(content.Name)?.ToLowerInvariant();
        // Only the last extension counts, so "archive.tar.gz" matches ".gz". Unlisted extensions
        // get FileIcon.
        return extension switch
        {
            ".pdf" => Icons.Material.Filled.PictureAsPdf,
            ".doc" or ".docx" => Icons.Material.Filled.Description,
            ".xls" or ".xlsx" => Icons.Material.Filled.TableChart,
            ".ppt" or ".pptx" => Icons.Material.Filled.Slideshow,
            ".png" or ".jpg" or ".gif" or ".bmp" or ".svg" or ".jpeg" or ".webp" => ImageIcon,
            ".mp3" or ".wav" or ".ogg" or ".flac" => AudioIcon,
            ".mp4" or ".mkv" or ".mov" or ".wmv" or ".avi" => VideoIcon,
            ".zip" or ".rar" or ".tar" or ".7z" or ".gz" => CompressedIcon,
            ".txt" or ".log" or ".md" => TextIcon,
            ".css" or ".java" or ".html" or ".cs" or ".js" or ".ts" or ".py" => CodeIcon,

            _ => FileIcon
        };
    }

    /// <summary>
    /// Each handler passes the bound Item to its callback. If the parent never assigned a callback,
    /// invoking it does nothing.
    /// </summary>
    private async Task OnOpenAsync() => await OnOpen.InvokeAsync(Item);

    private async Task OnPreviewAsync() => await OnPreview.InvokeAsync(Item);

    private async Task OnDownloadAsync() => await OnDownload.InvokeAsync(Item);

    private async Task OnShareAsync() => await OnShare.InvokeAsync(Item);

    private async Task OnRenameAsync() => await OnRename.InvokeAsync(Item);

    private async Task OnMoveAsync() => await OnMove.InvokeAsync(Item);

    private async Task OnDeleteAsync() => await OnDelete.InvokeAsync(Item);
}
