using Ixtetor.Vcp.Application.Dtos;

namespace Ixtetor.FileManagement.Directories;

/// <summary>
/// A row of a folder's content: a folder or a file.
/// </summary>
public class DirectoryContentDto : EntityDto<Guid>
{
    public string Name { get; set; } = null!;

    public bool IsDirectory { get; set; }

    public long Size { get; set; }

    public bool Shared { get; set; }

    public string? ShareToken { get; set; }

    public string ConcurrencyStamp { get; set; } = null!;
}
