/*
 * Names a new folder and the folder it goes under, if any.
 */
namespace Ixtetor.FileManagement.Directories;

public class CreateDirectoryInput
{
    public Guid? ParentId { get; set; }

    public string Name { get; set; } = null!;
}
