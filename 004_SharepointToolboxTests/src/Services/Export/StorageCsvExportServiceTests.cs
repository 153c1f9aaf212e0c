/*
 * Checks the CSV text that StorageCsvExportService.BuildCsv returns for StorageNode lists. The
 * tests cover the header columns, a header-only result for an empty list, and a node's name, site
 * title, file count and total size appearing in the output.
 */
using SharepointToolbox.Core.Models;
using SharepointToolbox.Services.Export;
using Xunit;

namespace SharepointToolbox.Tests.Services.Export;

/// <summary>
/// Unit tests for StorageCsvExportService.BuildCsv — pure function, no file I/O.
/// </summary>
public class StorageCsvExportServiceTests
{
    [Fact]
    public void BuildCsv_WithKnownNodes_ProducesHeaderRow()
    {
        var nodes = new List<StorageNode>();
        var csv = StorageCsvExportService.BuildCsv(nodes);
        Assert.Contains("Name", csv);
        // VersionSizeBytes is expected as a header column even though no test here sets it on a
        // node.
        Assert.Contains("VersionSizeBytes", csv);
        Assert.Contains("FileCount", csv);
        Assert.Contains("FolderCount", csv);
    }

    [Fact]
    public void BuildCsv_WithEmptyList_ReturnsHeaderOnly()
    {
        var csv = StorageCsvExportService.BuildCsv(new List<StorageNode>());
        var lines = csv.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        Assert.Single(lines);
    }

    [Fact]
    public void BuildCsv_NodeValues_AppearInOutput()
    {
        var nodes = new List<StorageNode>
        {
            new StorageNode
            {
                Name = "Documents",
                ParentName = "Root",
                SiteTitle = "Main Site",
                Library = "Shared Documents",
                TotalFileCount = 42,
                FolderCount = 5,
                TotalSizeBytes = 1048576,
            }
        };

        var csv = StorageCsvExportService.BuildCsv(nodes);
        Assert.Contains("Documents", csv);
        Assert.Contains("Main Site", csv);
        Assert.Contains("42", csv);
        // The size is looked for as raw bytes (1048576), not as a converted unit such as 1 MB.
        Assert.Contains("1048576", csv);
    }
}
