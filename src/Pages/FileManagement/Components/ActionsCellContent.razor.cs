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
    private const string CreateFileIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M14,2H6C4.9,2,4.01,2.9,4.01,4L4,20c0,1.1,0.89,2,1.99,2H18c1.1,0,2-0.9,2-2V8L14,2z M16,13h-3v3.75 c0,1.24-1.01,2.25-2.25,2.25S8.5,17.99,8.5,16.75c0-1.24,1.01-2.25,2.25-2.25c0.46,0,0.89,0.14,1.25,0.38V11h4V13z M13,9V3.5 L18.5,9H13z\"/></g>";
    private const string DirectoryIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M10 4H4c-1.1 0-1.99.9-1.99 2L2 18c0 1.1.9 2 2 2h16c1.1 0 2-.9 2-2V8c0-1.1-.9-2-2-2h-8l-2-2z\"/>";
    private const string ImageIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M21 19V5c0-1.1-.9-2-2-2H5c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2zM8.5 13.5l2.5 3.01L14.5 12l4.5 6H5l3.5-4.5z\"/>";
    private const string AudioIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M14,2H6C4.9,2,4.01,2.9,4.01,4L4,20c0,1.1,0.89,2,1.99,2H18c1.1,0,2-0.9,2-2V8L14,2z M16,13h-3v3.75 c0,1.24-1.01,2.25-2.25,2.25S8.5,17.99,8.5,16.75c0-1.24,1.01-2.25,2.25-2.25c0.46,0,0.89,0.14,1.25,0.38V11h4V13z M13,9V3.5 L18.5,9H13z\"/></g>";
    private const string VideoIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M14,2H6.01c-1.1,0-2,0.89-2,2L4,20c0,1.1,0.9,2,2,2h12c1.1,0,2-0.9,2-2V8L14,2z M13,9V3.5L18.5,9H13z M14,14l2-1.06v4.12 L14,16v1c0,0.55-0.45,1-1,1H9c-0.55,0-1-0.45-1-1v-4c0-0.55,0.45-1,1-1h4c0.55,0,1,0.45,1,1V14z\"/></g>";
    private const string CompressedIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M20,6h-8l-2-2H4C2.9,4,2.01,4.9,2.01,6L2,18c0,1.1,0.9,2,2,2h16c1.1,0,2-0.9,2-2V8C22,6.9,21.1,6,20,6z M18,12h-2v2h2v2h-2 v2h-2v-2h2v-2h-2v-2h2v-2h-2V8h2v2h2V12z\"/></g>";
    private const string TextIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M20.41,8.41l-4.83-4.83C15.21,3.21,14.7,3,14.17,3H5C3.9,3,3,3.9,3,5v14c0,1.1,0.9,2,2,2h14c1.1,0,2-0.9,2-2V9.83 C21,9.3,20.79,8.79,20.41,8.41z M7,7h7v2H7V7z M17,17H7v-2h10V17z M17,13H7v-2h10V13z\"/></g>";
    private const string CodeIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M9.4 16.6L4.8 12l4.6-4.6L8 6l-6 6 6 6 1.4-1.4zm5.2 0l4.6-4.6-4.6-4.6L16 6l6 6-6 6-1.4-1.4z\"/>";
    private const string FileIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 2c-1.1 0-1.99.9-1.99 2L4 20c0 1.1.89 2 1.99 2H18c1.1 0 2-.9 2-2V8l-6-6H6zm7 7V3.5L18.5 9H13z\"/>";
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
            ".pdf" => "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 2H8c-1.1 0-2 .9-2 2v12c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2V4c0-1.1-.9-2-2-2zm-8.5 7.5c0 .83-.67 1.5-1.5 1.5H9v2H7.5V7H10c.83 0 1.5.67 1.5 1.5v1zm5 2c0 .83-.67 1.5-1.5 1.5h-2.5V7H15c.83 0 1.5.67 1.5 1.5v3zm4-3H19v1h1.5V11H19v2h-1.5V7h3v1.5zM9 9.5h1v-1H9v1zM4 6H2v14c0 1.1.9 2 2 2h14v-2H4V6zm10 5.5h1v-3h-1v3z\"/>",
            ".doc" or ".docx" => "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M14 2H6c-1.1 0-1.99.9-1.99 2L4 20c0 1.1.89 2 1.99 2H18c1.1 0 2-.9 2-2V8l-6-6zm2 16H8v-2h8v2zm0-4H8v-2h8v2zm-3-5V3.5L18.5 9H13z\"/>",
            ".xls" or ".xlsx" => "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M10 10.02h5V21h-5zM17 21h3c1.1 0 2-.9 2-2v-9h-5v11zm3-18H5c-1.1 0-2 .9-2 2v3h19V5c0-1.1-.9-2-2-2zM3 19c0 1.1.9 2 2 2h3V10H3v9z\"/>",
            ".ppt" or ".pptx" => "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M10 8v8l5-4-5-4zm9-5H5c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm0 16H5V5h14v14z\"/>",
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
