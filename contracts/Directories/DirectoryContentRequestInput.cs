using Ixtetor.Vcp.Application.Dtos;

namespace Ixtetor.FileManagement.Directories;

public class DirectoryContentRequestInput : PagedAndSortedResultRequestDto
{
    /// <summary>
    /// The folder; null for the top level.
    /// </summary>
    public Guid? Id { get; set; }

    public string? Filter { get; set; }
}
