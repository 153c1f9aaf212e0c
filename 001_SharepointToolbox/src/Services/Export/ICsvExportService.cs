using SharepointToolbox.Core.Models;

namespace SharepointToolbox.Services.Export;

public interface ICsvExportService
{
    /// <summary>
    /// The nodes and everything below them, a row each.
    /// </summary>
    Task ExportAsync(IEnumerable<StorageNode> nodes, string filePath, IProgress<OperationProgress>? progress = null, CancellationToken ct = default);
}
