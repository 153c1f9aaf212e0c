/*
 * Checks the two text builders of SearchExportService on SearchResult lists. BuildCsv must write a
 * header naming the columns, a row carrying a result's values, and only the header for an empty
 * list. BuildHtml must return a full page that contains a sortRows script function and a
 * filterInput element. Inputs are built in memory, and the tests only look for substrings or count
 * lines, so column order and formatting are not pinned.
 */
using SharepointToolbox.Core.Models;
using SharepointToolbox.Services.Export;
using Xunit;

namespace SharepointToolbox.Tests.Services.Export;

/// <summary>
/// Unit tests for SearchExportService.BuildCsv and BuildHtml — pure functions, no file I/O.
/// </summary>
public class SearchExportServiceTests
{
    [Fact]
    public void BuildCsv_WithKnownResults_ContainsExpectedHeader()
    {
        var results = new List<SearchResult>
        {
            new SearchResult
            {
                Title = "doc.docx",
                SiteUrl = "https://contoso.sharepoint.com",
                ServerRelativeUrl = "/Shared Documents/doc.docx",
                Author = "Alice",
                ModifiedBy = "Bob",
                LastModified = new DateTime(2025, 1, 15),
                Created = new DateTime(2024, 6, 1),
                SizeBytes = 1024
            }
        };

        var csv = SearchExportService.BuildCsv(results);

        Assert.Contains("Name", csv);
        Assert.Contains("SiteUrl", csv);
        Assert.Contains("doc.docx", csv);
        Assert.Contains("Alice", csv);
        Assert.Contains("Bob", csv);
    }

    [Fact]
    public void BuildCsv_WithEmptyList_ReturnsHeaderOnly()
    {
        var csv = SearchExportService.BuildCsv(new List<SearchResult>());
        var lines = csv.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        Assert.Single(lines);   // header only
    }

    [Fact]
    public void BuildCsv_ResultValues_AppearInOutput()
    {
        var results = new List<SearchResult>
        {
            new SearchResult
            {
                // Only four fields are set, so BuildCsv must still produce a row when the path,
                // the editor and the dates are left at their defaults.
                Title = "report.xlsx",
                SiteUrl = "https://contoso.sharepoint.com/sites/Marketing",
                Author = "Charlie",
                SizeBytes = 2048
            }
        };

        var csv = SearchExportService.BuildCsv(results);
        Assert.Contains("report.xlsx", csv);
        Assert.Contains("Marketing", csv);
        Assert.Contains("Charlie", csv);
        // The size is looked for as the raw byte count, so writing 2048 as "2 KB" or as "2,048"
        // would fail this test.
        Assert.Contains("2048", csv);
    }

    [Fact]
    public void BuildHtml_WithResults_ContainsSortableColumnScript()
    {
        var results = new List<SearchResult>
        {
            new SearchResult { Title = "test.pdf", SiteUrl = "https://contoso.sharepoint.com" }
        };

        var html = SearchExportService.BuildHtml(results);

        // The function declaration is matched together with its opening parenthesis, so renaming
        // the script function breaks the test.
        Assert.Contains("function sortRows(", html);
    }

    [Fact]
    public void BuildHtml_WithResults_ContainsFilterInput()
    {
        var results = new List<SearchResult>
        {
            new SearchResult { Title = "test.pdf", SiteUrl = "https://contoso.sharepoint.com" }
        };

        var html = SearchExportService.BuildHtml(results);
        Assert.Contains("filterInput", html);
    }

    [Fact]
    public void BuildHtml_WithEmptyList_ReturnsValidHtml()
    {
        var html = SearchExportService.BuildHtml(new List<SearchResult>());
        Assert.Contains("<!DOCTYPE html>", html);
        Assert.Contains("</html>", html);
    }
}
