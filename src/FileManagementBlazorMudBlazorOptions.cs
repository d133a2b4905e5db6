/*
 * Holds an optional root URL for file downloads; null when unset.
 */
namespace Ixtetor.FileManagement.Blazor.MudBlazor;

public class FileManagementBlazorMudBlazorOptions
{
    public string? FileDownloadRootUrl { get; set; }
}
