// Stand-in for the File Management server's file service, over the in-memory store.
using Ixtetor.FileManagement.Files;
using Microsoft.Extensions.Configuration;

namespace Ixtetor.FileManagement;

public class FileDescriptorAppService(FileManagementStore store, IConfiguration configuration) : IFileDescriptorAppService
{
    public Task<FileDescriptorDto> GetAsync(Guid id)
    {
        lock (store.SyncRoot)
        {
            var file = store.GetFile(id);
            return Task.FromResult(new FileDescriptorDto { Id = file.Id, Name = file.Name, Shared = file.ShareToken != null });
        }
    }

    public Task UploadAsync(Guid? directoryId, string name, string contentType, byte[] content)
    {
        lock (store.SyncRoot)
        {
            name = FileManagementStore.CheckName(name);
            store.CheckDirectoryExists(directoryId);
            FileManagementStore.CheckUnique(FilesIn(directoryId).Select(x => x.Name), name);
            if (UsedSize() + content.Length > MaxStorageSize())
            {
                throw new InvalidOperationException($"There is not enough storage space left for '{name}'.");
            }

            var file = new FileEntry { Name = name, DirectoryId = directoryId, ContentType = contentType, Content = content };
            store.Files.Add(file.Id, file);
            return Task.CompletedTask;
        }
    }

    public Task RenameAsync(Guid id, RenameFileInput input)
    {
        lock (store.SyncRoot)
        {
            var file = store.GetFile(id);
            var name = FileManagementStore.CheckName(input.Name);
            FileManagementStore.CheckUnique(FilesIn(file.DirectoryId).Where(x => x != file).Select(x => x.Name), name);
            file.ConcurrencyStamp = FileManagementStore.RenewStamp(file.ConcurrencyStamp, input.ConcurrencyStamp);
            file.Name = name;
            return Task.CompletedTask;
        }
    }

    public Task MoveAsync(MoveFileInput input)
    {
        lock (store.SyncRoot)
        {
            var file = store.GetFile(input.Id);
            store.CheckDirectoryExists(input.NewDirectoryId);
            FileManagementStore.CheckUnique(FilesIn(input.NewDirectoryId).Where(x => x != file).Select(x => x.Name), file.Name);
            file.ConcurrencyStamp = FileManagementStore.RenewStamp(file.ConcurrencyStamp, input.ConcurrencyStamp);
            file.DirectoryId = input.NewDirectoryId;
            return Task.CompletedTask;
        }
    }

    public Task DeleteAsync(Guid id)
    {
        lock (store.SyncRoot)
        {
            store.Files.Remove(store.GetFile(id).Id);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// A shared file keeps one share token until sharing is turned off.
    /// </summary>
    public Task ShareFileAsync(Guid id, bool enable)
    {
        lock (store.SyncRoot)
        {
            var file = store.GetFile(id);
            file.ShareToken = enable ? file.ShareToken ?? Guid.NewGuid().ToString("N") : null;
            return Task.CompletedTask;
        }
    }

    public Task<DownloadTokenResultDto> GetDownloadTokenAsync(Guid id)
    {
        lock (store.SyncRoot)
        {
            var token = Guid.NewGuid().ToString("N");
            store.GetFile(id).DownloadTokens.Add(token);
            return Task.FromResult(new DownloadTokenResultDto { Token = token });
        }
    }

    public Task<StorageSizeInfoDto> GetStorageSizeInfoAsync()
    {
        lock (store.SyncRoot)
        {
            var used = UsedSize();
            var max = MaxStorageSize();
            return Task.FromResult(new StorageSizeInfoDto
            {
                TotalUsedSize = used,
                MaxStorageSize = max,
                AvailableSize = max - used,
                FormattedUsedSize = Format(used),
                FormattedMaxSize = Format(max),
                FormattedAvailableSize = Format(max - used)
            });
        }
    }

    private IEnumerable<FileEntry> FilesIn(Guid? directoryId) => store.Files.Values.Where(x => x.DirectoryId == directoryId);

    private long UsedSize() => store.Files.Values.Sum(x => (long)x.Content.Length);

    private long MaxStorageSize() => configuration.GetValue<long>("FileManagement:MaxStorageSize");

    private static string Format(long bytes)
    {
        string[] units = ["B", "KB", "MB", "GB", "TB"];
        var unit = 0;
        double value = bytes;
        for (; Math.Abs(value) >= 1024 && unit < units.Length - 1; unit++)
        {
            value /= 1024;
        }

        return unit == 0 ? $"{bytes} B" : $"{value:0.##} {units[unit]}";
    }
}
