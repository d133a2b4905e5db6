namespace Ixtetor.FileManagement.Directories;

public class MoveDirectoryInput
{
    public Guid Id { get; set; }

    /// <summary>
    /// The new parent; null for the top level.
    /// </summary>
    public Guid? NewParentId { get; set; }

    public string? ConcurrencyStamp { get; set; }
}
