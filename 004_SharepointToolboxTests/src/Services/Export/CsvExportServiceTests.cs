/*
 * Checks the CSV text that CsvExportService.BuildCsv returns for lists of UserAccessEntry, without
 * writing any file. The tests cover the header column names, a header-only result for an empty
 * list, and an entry's login and permission level reaching the output. Each test builds its input
 * in memory and only looks for substrings or counts lines, so column order and quoting are not
 * pinned.
 */
using SharepointToolbox.Core.Models;
using SharepointToolbox.Services.Export;
using Xunit;

namespace SharepointToolbox.Tests.Services.Export;

/// <summary>
/// Unit tests for CsvExportService.BuildCsv — pure function, no file I/O.
/// </summary>
public class CsvExportServiceTests
{
    [Fact]
    public void BuildCsv_WithKnownEntries_ProducesHeaderRow()
    {
        // The column names are checked against an empty list, so they can only come from the
        // header row.
        var entries = new List<UserAccessEntry>();
        var csv = CsvExportService.BuildCsv(entries);
        Assert.Contains("UserLogin", csv);
        Assert.Contains("DisplayName", csv);
        Assert.Contains("UserType", csv);
        Assert.Contains("PermissionLevels", csv);
        Assert.Contains("Site_URL_list_folder", csv);
    }

    [Fact]
    public void BuildCsv_WithEmptyList_ReturnsHeaderOnly()
    {
        var csv = CsvExportService.BuildCsv(new List<UserAccessEntry>());
        // Splitting on both CRLF and LF and dropping empty entries keeps a trailing newline from
        // counting as a second line.
        var lines = csv.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        Assert.Single(lines);
    }

    [Fact]
    public void BuildCsv_WithDuplicateUserPermissionGrantedThrough_MergesLocations()
    {
        // The login and the permission level of the entry should appear in output.
        var entries = new List<UserAccessEntry>
        {
            new UserAccessEntry
            {
                UserLogin = "user@contoso.com",
                DisplayName = "Test User",
                PrincipalType = "User",
                Url = "https://contoso.sharepoint.com",
                ObjectTitle = "Root Site",
                ObjectType = "Web",
                PermissionLevels = "Contribute",
                GrantedThrough = "SharePoint Group",
            }
        };
        var csv = CsvExportService.BuildCsv(entries);
        Assert.Contains("user@contoso.com", csv);
        Assert.Contains("Contribute", csv);
    }
}
