/*
 * Checks the HTML report that HtmlExportService.BuildHtml builds from UserAccessEntry lists. The
 * tests cover the user's login and display name appearing, the HTML_TITLE token being replaced
 * while a fixed title text is present, a page with a table for an empty list, and an external-user
 * marker appearing HTML-encoded.
 */
using SharepointToolbox.Core.Models;
using SharepointToolbox.Services.Export;
using Xunit;

namespace SharepointToolbox.Tests.Services.Export;

/// <summary>
/// Unit tests for HtmlExportService.BuildHtml — pure function, no file I/O.
/// </summary>
public class HtmlExportServiceTests
{
    [Fact]
    public void BuildHtml_WithKnownEntries_ContainsUserNames()
    {
        var entries = new List<UserAccessEntry>
        {
            new UserAccessEntry
            {
                UserLogin = "alice@contoso.com",
                DisplayName = "Alice Test",
                PrincipalType = "User",
                Url = "https://contoso.sharepoint.com",
                ObjectTitle = "Root Site",
                ObjectType = "Web",
                PermissionLevels = "Full Control",
                GrantedThrough = "Direct",
            }
        };
        var html = HtmlExportService.BuildHtml(entries);
        Assert.Contains("alice@contoso.com", html);
        Assert.Contains("Alice Test", html);
        Assert.DoesNotContain("HTML_TITLE", html); // placeholder should be replaced
        // Besides the token being gone, this fixed text must appear, so changing the report's
        // wording breaks this assertion.
        Assert.Contains("Session EPO", html);
    }

    [Fact]
    public void BuildHtml_WithEmptyList_ReturnsValidHtml()
    {
        var html = HtmlExportService.BuildHtml(new List<UserAccessEntry>());
        Assert.Contains("<!DOCTYPE html>", html);
        // The table element is expected even when there are no rows to put in it.
        Assert.Contains("<table", html);
    }

    [Fact]
    public void BuildHtml_WithExternalUser_ContainsExtHashMarker()
    {
        var entries = new List<UserAccessEntry>
        {
            new UserAccessEntry
            {
                // No input field holds "#ext#", so the encoded marker the test expects must be
                // added by BuildHtml for this entry.
                UserLogin = "external|ext_user@partner.com",
                DisplayName = "External User",
                PrincipalType = "EXTUSER",
                Url = "https://contoso.sharepoint.com",
                ObjectTitle = "Site",
                ObjectType = "Web",
                PermissionLevels = "Read",
                GrantedThrough = "Direct",
            }
        };
        var html = HtmlExportService.BuildHtml(entries);
        // The "#" of the ext marker is HTML-encoded as &#35;, so the literal "#ext#" would not
        // match.
        Assert.Contains("&#35;ext&#35;", html);
    }
}
