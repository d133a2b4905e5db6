/*
 * Carries a folder's new name and, optionally, the concurrency stamp it was loaded with.
 */
namespace Ixtetor.FileManagement.Directories;

public class RenameDirectoryInput
{
    public string Name { get; set; } = null!;

    public string? ConcurrencyStamp { get; set; }
}
