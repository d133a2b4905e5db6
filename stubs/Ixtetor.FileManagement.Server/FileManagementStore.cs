// Stand-in for the File Management server: the folders and files, kept in memory for the life of the process.
namespace Ixtetor.FileManagement;

public class DirectoryEntry
{
    public Guid Id { get; } = Guid.NewGuid();

    public required string Name { get; set; }

    public Guid? ParentId { get; set; }

    public string ConcurrencyStamp { get; set; } = Guid.NewGuid().ToString("N");
}

public class FileEntry
{
    public Guid Id { get; } = Guid.NewGuid();

    public required string Name { get; set; }

    public Guid? DirectoryId { get; set; }

    public required string ContentType { get; init; }

    public required byte[] Content { get; init; }

    public string ConcurrencyStamp { get; set; } = Guid.NewGuid().ToString("N");

    public string? ShareToken { get; set; }

    public HashSet<string> DownloadTokens { get; } = [];
}

public class FileManagementStore
{
    public object SyncRoot { get; } = new();

    public Dictionary<Guid, DirectoryEntry> Directories { get; } = [];

    public Dictionary<Guid, FileEntry> Files { get; } = [];

    public DirectoryEntry GetDirectory(Guid id)
    {
        return Directories.GetValueOrDefault(id) ?? throw new InvalidOperationException("The folder does not exist.");
    }

    public FileEntry GetFile(Guid id)
    {
        return Files.GetValueOrDefault(id) ?? throw new InvalidOperationException("The file does not exist.");
    }

    /// <summary>
    /// A folder that is given must exist; null is the top level.
    /// </summary>
    public void CheckDirectoryExists(Guid? id)
    {
        if (id.HasValue)
        {
            GetDirectory(id.Value);
        }
    }

    public static string CheckName(string? name)
    {
        return string.IsNullOrWhiteSpace(name) ? throw new InvalidOperationException("A name is required.") : name.Trim();
    }

    /// <summary>
    /// A stamp that is given must be the current one; each change gives a new stamp.
    /// </summary>
    public static string RenewStamp(string current, string? given)
    {
        if (given != null && given != current)
        {
            throw new InvalidOperationException("It was changed since you loaded it; reload the page and try again.");
        }

        return Guid.NewGuid().ToString("N");
    }

    public static void CheckUnique(IEnumerable<string> takenNames, string name)
    {
        if (takenNames.Contains(name, StringComparer.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException($"The name '{name}' is already taken here.");
        }
    }
}
