/*
 * One node of a storage tree, whose Children nest further nodes. Sizes are in bytes, and the
 * version size is derived rather than stored.
 */
namespace SharepointToolbox.Core.Models;

public class StorageNode
{
    public StorageNodeType NodeType { get; set; }
    public string Name { get; set; } = "";
    /// <summary>The site, library or folder the node lies in.</summary>
    public string ParentName { get; set; } = "";
    public string Url { get; set; } = "";
    public string SiteTitle { get; set; } = "";
    public string Library { get; set; } = "";
    public long TotalSizeBytes { get; set; }
    public long FileStreamSizeBytes { get; set; }
    /// <summary>
    /// This is whatever the total exceeds the file streams by: 150 MB total with 100 MB of streams
    /// gives 50 MB.
    /// </summary>
    public long VersionSizeBytes => TotalSizeBytes - FileStreamSizeBytes;
    public long TotalFileCount { get; set; }
    /// <summary>The folders directly in the node.</summary>
    public int FolderCount { get; set; }
    public DateTime? LastModified { get; set; }
    public int IndentLevel { get; set; }
    public List<StorageNode> Children { get; set; } = [];
}
