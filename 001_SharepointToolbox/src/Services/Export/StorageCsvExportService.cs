/*
 * Writes storage trees as CSV through CsvExportService.Format, so quoting and CRLF lines match the
 * other exports. Flatten walks each tree depth-first and yields a node before everything below it,
 * so a node's row always comes after its parent's. A null LastModified leaves its field empty.
 */
using System.IO;
using System.Text;
using SharepointToolbox.Core.Models;

namespace SharepointToolbox.Services.Export;

public class StorageCsvExportService : ICsvExportService
{
    /// <summary>
    /// A row for each node and, after it, each node below it; sizes are in bytes.
    /// </summary>
    public static string BuildCsv(IEnumerable<StorageNode> nodes) =>
        CsvExportService.Format(
            ["Name", "ParentName", "SiteTitle", "Library", "Url", "TotalSizeBytes", "FileStreamSizeBytes", "VersionSizeBytes",
             "TotalFileCount", "FolderCount", "LastModified"],
            nodes.SelectMany(Flatten).Select(n => new[]
            {
                n.Name, n.ParentName, n.SiteTitle, n.Library, n.Url, n.TotalSizeBytes.ToString(), n.FileStreamSizeBytes.ToString(),
                n.VersionSizeBytes.ToString(), n.TotalFileCount.ToString(), n.FolderCount.ToString(), n.LastModified?.ToString("yyyy-MM-dd HH:mm")
            }));

    /// <summary>
    /// Writes UTF-8 with a byte order mark, like CsvExportService; ct can cancel the write.
    /// </summary>
    public Task ExportAsync(IEnumerable<StorageNode> nodes, string filePath, IProgress<OperationProgress>? progress = null, CancellationToken ct = default) =>
        File.WriteAllTextAsync(filePath, BuildCsv(nodes), new UTF8Encoding(true), ct);

    /// <summary>
    /// Pre-order. For a library with folders A and B, it yields the library, then A, then A's
    /// descendants, then B.
    /// </summary>
    internal static IEnumerable<StorageNode> Flatten(StorageNode node) => node.Children.SelectMany(Flatten).Prepend(node);
}
