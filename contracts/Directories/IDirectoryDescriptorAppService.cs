using Ixtetor.Vcp.Application.Dtos;

namespace Ixtetor.FileManagement.Directories;

public interface IDirectoryDescriptorAppService
{
    /// <summary>
    /// The folders directly under the parent; a null parent gives the top-level folders.
    /// </summary>
    Task<ListResultDto<DirectoryDescriptorInfoDto>> GetListAsync(Guid? parentId);

    /// <summary>
    /// The folders and files of a folder, filtered, sorted and paged.
    /// </summary>
    Task<PagedResultDto<DirectoryContentDto>> GetContentAsync(DirectoryContentRequestInput input);

    Task CreateAsync(CreateDirectoryInput input);

    Task RenameAsync(Guid id, RenameDirectoryInput input);

    Task MoveAsync(MoveDirectoryInput input);

    Task DeleteAsync(Guid id);
}
