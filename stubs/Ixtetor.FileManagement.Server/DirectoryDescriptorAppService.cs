// Stand-in for the File Management server's folder service, over the in-memory store.
using Ixtetor.FileManagement.Directories;
using Ixtetor.Vcp.Application.Dtos;

namespace Ixtetor.FileManagement;

public class DirectoryDescriptorAppService(FileManagementStore store) : IDirectoryDescriptorAppService
{
    public Task<ListResultDto<DirectoryDescriptorInfoDto>> GetListAsync(Guid? parentId)
    {
        lock (store.SyncRoot)
        {
            var items = Children(parentId).OrderBy(x => x.Name).Select(x => new DirectoryDescriptorInfoDto
            {
                Id = x.Id,
                Name = x.Name,
                ParentId = x.ParentId,
                HasChildren = Children(x.Id).Any()
            });
            return Task.FromResult(new ListResultDto<DirectoryDescriptorInfoDto> { Items = [.. items] });
        }
    }

    /// <summary>
    /// Folders come before files; each is sorted by name, "Name DESC" reversing the order.
    /// </summary>
    public Task<PagedResultDto<DirectoryContentDto>> GetContentAsync(DirectoryContentRequestInput input)
    {
        lock (store.SyncRoot)
        {
            var directories = Children(input.Id).Select(x => new DirectoryContentDto
            {
                Id = x.Id,
                Name = x.Name,
                IsDirectory = true,
                ConcurrencyStamp = x.ConcurrencyStamp
            });
            var files = store.Files.Values.Where(x => x.DirectoryId == input.Id).Select(x => new DirectoryContentDto
            {
                Id = x.Id,
                Name = x.Name,
                Size = x.Content.Length,
                Shared = x.ShareToken != null,
                ShareToken = x.ShareToken,
                ConcurrencyStamp = x.ConcurrencyStamp
            });
            var content = directories.Concat(files)
                .Where(x => string.IsNullOrEmpty(input.Filter) || x.Name.Contains(input.Filter, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(x => x.IsDirectory);
            var sorted = (string.Equals(input.Sorting, "Name DESC", StringComparison.OrdinalIgnoreCase)
                ? content.ThenByDescending(x => x.Name, StringComparer.OrdinalIgnoreCase)
                : content.ThenBy(x => x.Name, StringComparer.OrdinalIgnoreCase)).ToList();
            return Task.FromResult(new PagedResultDto<DirectoryContentDto>
            {
                TotalCount = sorted.Count,
                Items = [.. sorted.Skip(input.SkipCount).Take(input.MaxResultCount)]
            });
        }
    }

    public Task CreateAsync(CreateDirectoryInput input)
    {
        lock (store.SyncRoot)
        {
            var name = FileManagementStore.CheckName(input.Name);
            store.CheckDirectoryExists(input.ParentId);
            FileManagementStore.CheckUnique(Children(input.ParentId).Select(x => x.Name), name);
            var directory = new DirectoryEntry { Name = name, ParentId = input.ParentId };
            store.Directories.Add(directory.Id, directory);
            return Task.CompletedTask;
        }
    }

    public Task RenameAsync(Guid id, RenameDirectoryInput input)
    {
        lock (store.SyncRoot)
        {
            var directory = store.GetDirectory(id);
            var name = FileManagementStore.CheckName(input.Name);
            FileManagementStore.CheckUnique(Children(directory.ParentId).Where(x => x != directory).Select(x => x.Name), name);
            directory.ConcurrencyStamp = FileManagementStore.RenewStamp(directory.ConcurrencyStamp, input.ConcurrencyStamp);
            directory.Name = name;
            return Task.CompletedTask;
        }
    }

    public Task MoveAsync(MoveDirectoryInput input)
    {
        lock (store.SyncRoot)
        {
            var directory = store.GetDirectory(input.Id);
            store.CheckDirectoryExists(input.NewParentId);
            for (var parentId = input.NewParentId; parentId != null; parentId = store.Directories[parentId.Value].ParentId)
            {
                if (parentId == directory.Id)
                {
                    throw new InvalidOperationException("A folder can't be moved into itself or a folder below it.");
                }
            }

            FileManagementStore.CheckUnique(Children(input.NewParentId).Where(x => x != directory).Select(x => x.Name), directory.Name);
            directory.ConcurrencyStamp = FileManagementStore.RenewStamp(directory.ConcurrencyStamp, input.ConcurrencyStamp);
            directory.ParentId = input.NewParentId;
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Deletes the folder with all the folders and files below it.
    /// </summary>
    public Task DeleteAsync(Guid id)
    {
        lock (store.SyncRoot)
        {
            var directory = store.GetDirectory(id);
            foreach (var child in Children(directory.Id).ToList())
            {
                DeleteAsync(child.Id);
            }

            foreach (var file in store.Files.Values.Where(x => x.DirectoryId == id).ToList())
            {
                store.Files.Remove(file.Id);
            }

            store.Directories.Remove(id);
            return Task.CompletedTask;
        }
    }

    private IEnumerable<DirectoryEntry> Children(Guid? parentId) => store.Directories.Values.Where(x => x.ParentId == parentId);
}
