/*
 * Checks the HTML page that DuplicatesHtmlExportService.BuildHtml builds from DuplicateGroup
 * lists. The tests cover the doctype, a card for each group with its name and copy count, and a
 * complete html element when there are no groups.
 */
using SharepointToolbox.Core.Models;
using SharepointToolbox.Services.Export;
using Xunit;

namespace SharepointToolbox.Tests.Services.Export;

/// <summary>
/// Unit tests for DuplicatesHtmlExportService.BuildHtml — pure function, no file I/O.
/// </summary>
public class DuplicatesHtmlExportServiceTests
{
    [Fact]
    public void BuildHtml_WithGroups_ContainsGroupCards()
    {
        var groups = new List<DuplicateGroup> { new DuplicateGroup { Name = "report.docx", InstanceCount = 2 } }
            .AsReadOnly();
        var html = DuplicatesHtmlExportService.BuildHtml(groups);
        Assert.Contains("<!DOCTYPE html>", html);
        // The card markup is matched exactly, so a change to its class, its heading tag or the
        // copy-count wording breaks this test.
        Assert.Contains("<div class=\"dup-group\"><h2>report.docx</h2><p>2 copies", html);
    }

    [Fact]
    public void BuildHtml_WithMultipleGroups_AllGroupNamesPresent()
    {
        var groups = new List<DuplicateGroup>
        {
            new DuplicateGroup { Name = "report.docx", InstanceCount = 3, Wasted = 4096 },
            new DuplicateGroup { Name = "budget.xlsx", InstanceCount = 2, Wasted = 1024 }
        }.AsReadOnly();
        var html = DuplicatesHtmlExportService.BuildHtml(groups);
        Assert.Contains("report.docx", html);
        Assert.Contains("budget.xlsx", html);
    }

    [Fact]
    public void BuildHtml_WithEmptyList_ReturnsValidHtml()
    {
        // With no groups, the page must still be opened and closed.
        var html = DuplicatesHtmlExportService.BuildHtml(Array.Empty<DuplicateGroup>());
        Assert.Contains("<html", html);
        Assert.Contains("</html>", html);
    }
}
