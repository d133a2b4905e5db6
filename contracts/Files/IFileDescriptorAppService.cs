namespace Ixtetor.FileManagement.Files;

public interface IFileDescriptorAppService
{
    Task<FileDescriptorDto> GetAsync(Guid id);

    /// <summary>
    /// Stores a file in the folder; a null folder is the top level.
    /// </summary>
    Task UploadAsync(Guid? directoryId, string name, string contentType, byte[] content);

    Task RenameAsync(Guid id, RenameFileInput input);

    Task MoveAsync(MoveFileInput input);

    Task DeleteAsync(Guid id);

    Task ShareFileAsync(Guid id, bool enable);

    /// <summary>
    /// A token that lets the download endpoint send the file.
    /// </summary>
    Task<DownloadTokenResultDto> GetDownloadTokenAsync(Guid id);

    Task<StorageSizeInfoDto> GetStorageSizeInfoAsync();
}
