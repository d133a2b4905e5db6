/*
 * A file's new name, with an optional concurrency stamp from loading.
 */
namespace Ixtetor.FileManagement.Files;

public class RenameFileInput
{
    public string Name { get; set; } = null!;

    public string? ConcurrencyStamp { get; set; }
}
