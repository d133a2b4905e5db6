/*
 * Describes one folder by its name and parent, plus a HasChildren flag.
 */
using Ixtetor.Vcp.Application.Dtos;

namespace Ixtetor.FileManagement.Directories;

public class DirectoryDescriptorInfoDto : EntityDto<Guid>
{
    public string Name { get; set; } = null!;

    public Guid? ParentId { get; set; }

    public bool HasChildren { get; set; }
}
