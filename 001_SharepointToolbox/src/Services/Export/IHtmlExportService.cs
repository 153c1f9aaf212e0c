using SharepointToolbox.Core.Models;

namespace SharepointToolbox.Services.Export;

public interface IHtmlExportService
{
    /// <summary>
    /// The storage report of the root's children, with a treemap of their sizes.
    /// </summary>
    void ExportAsync(StorageNode root, string filePath);
}
