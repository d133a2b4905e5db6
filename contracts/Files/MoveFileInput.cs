namespace Ixtetor.FileManagement.Files;

public class MoveFileInput
{
    public Guid Id { get; set; }

    /// <summary>
    /// The new folder; null for the top level.
    /// </summary>
    public Guid? NewDirectoryId { get; set; }

    public string? ConcurrencyStamp { get; set; }
}
