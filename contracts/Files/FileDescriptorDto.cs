/*
 * A file's id and name, and whether it is shared.
 */
using Ixtetor.Vcp.Application.Dtos;

namespace Ixtetor.FileManagement.Files;

public class FileDescriptorDto : EntityDto<Guid>
{
    public string Name { get; set; } = null!;

    public bool Shared { get; set; }
}
