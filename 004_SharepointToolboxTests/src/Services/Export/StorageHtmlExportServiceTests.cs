/*
 * Checks the HTML page that StorageHtmlExportService.BuildHtml builds from root StorageNodes and a
 * site title, always with the treemap turned off. The page must contain the toggleLib script name
 * and the title. An empty root list must still give a closed html element, and each library root
 * must appear by name.
 */
using SharepointToolbox.Core.Models;
using SharepointToolbox.Services.Export;
using Xunit;

namespace SharepointToolbox.Tests.Services.Export;

/// <summary>
/// Unit tests for StorageHtmlExportService.BuildHtml — pure function, no file I/O.
/// </summary>
public class StorageHtmlExportServiceTests
{
    [Fact]
    public void BuildHtml_WithNodes_ContainsToggleJs()
    {
        var roots = new List<StorageNode>
        {
            new StorageNode
            {
                // Children is set to an empty list on every node in these tests, so the builder is
                // never given a node without a child collection.
                Name = "Test Site",
                SiteTitle = "Test Site",
                Library = "",
                TotalSizeBytes = 512,
                Children = new List<StorageNode>(),
            }
        };

        var html = StorageHtmlExportService.BuildHtml(roots, "Test Site", includeTreemap: false);
        Assert.Contains("<!DOCTYPE html>", html);
        Assert.Contains("toggleLib", html);
        Assert.Contains("Test Site", html);
    }

    [Fact]
    public void BuildHtml_WithEmptyList_ReturnsValidHtml()
    {
        var html = StorageHtmlExportService.BuildHtml(
            Array.Empty<StorageNode>(),
            "Empty Site",
            includeTreemap: false);
        Assert.Contains("<html", html);
        Assert.Contains("</html>", html);
    }

    [Fact]
    public void BuildHtml_WithMultipleLibraries_EachLibraryAppearsInOutput()
    {
        var roots = new List<StorageNode>
        {
            new StorageNode { Name = "Lib1", SiteTitle = "S", Library = "Lib1", TotalSizeBytes = 100, Children = new List<StorageNode>() },
            new StorageNode { Name = "Lib2", SiteTitle = "S", Library = "Lib2", TotalSizeBytes = 200, Children = new List<StorageNode>() },
        };

        // The third argument is includeTreemap, passed here by position as false, just as the
        // other tests pass it by name.
        var html = StorageHtmlExportService.BuildHtml(roots, "S", false);
        Assert.Contains("Lib1", html);
        Assert.Contains("Lib2", html);
    }
}
