namespace SharepointToolbox.Core.Models;

public sealed class DuplicateItem
{
    /// <summary>
    /// From list scans these hold GetHashCode values of the web and list GUIDs, not the GUIDs
    /// themselves. Search rows set ListId to 0.
    /// </summary>
    public int SiteId { get; init; }
    public int ListId { get; init; }
    public int ListItemId { get; init; }
    public string FileName { get; init; } = string.Empty;
    public string FileUrl { get; init; } = string.Empty;
    public string FileRef { get; init; } = string.Empty;
    public long FileSizeBytes { get; init; }
    public string? ContentHash { get; set; }
    public string LibraryName { get; init; } = string.Empty;
    public DateTime Created { get; init; }
    public DateTime Modified { get; init; }
    /// <summary>Of a folder: the folders and files directly in it; null for a file.</summary>
    public int? SubFolderCount { get; init; }
    public int? DirectFileCount { get; init; }
}
