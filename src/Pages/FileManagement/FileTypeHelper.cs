namespace Ixtetor.FileManagement.Blazor.MudBlazor.Pages.FileManagement;

public static class FileTypeHelper
{
    private static readonly string[] ImageExtensions = [".png", ".jpg", ".gif", ".bmp", ".svg", ".jpeg", ".webp"];

    /// <summary>
    /// Whether the name ends with an image extension, whatever its case.
    /// </summary>
    public static bool IsImage(string fileName)
    {
        return ImageExtensions.Contains(Path.GetExtension(fileName).ToLowerInvariant());
    }
}
