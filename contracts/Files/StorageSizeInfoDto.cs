namespace Ixtetor.FileManagement.Files;

/// <summary>
/// Sizes in bytes, each also given formatted for display.
/// </summary>
public class StorageSizeInfoDto
{
    public long TotalUsedSize { get; set; }

    public long MaxStorageSize { get; set; }

    public long AvailableSize { get; set; }

    public string FormattedUsedSize { get; set; } = null!;

    public string FormattedMaxSize { get; set; } = null!;

    public string FormattedAvailableSize { get; set; } = null!;
}
