/*
 * Turns search results into the file search CSV and HTML reports, both through the shared
 * builders. The CSV keeps the site URL and the server-relative path in separate columns. The HTML
 * joins them into one URL and passes a DateTime.MinValue date as null, so that date shows empty.
 */
using SharepointToolbox.Core.Models;

namespace SharepointToolbox.Services.Export;

public class SearchExportService
{
    /// <summary>
    /// Dates are formatted without a check, so a DateTime.MinValue date prints here as 0001-01-01.
    /// </summary>
    public static string BuildCsv(IEnumerable<SearchResult> results) =>
        CsvExportService.Format(["Name", "SiteUrl", "ServerRelativeUrl", "Author", "ModifiedBy", "Created", "Modified", "SizeBytes"],
            results.Select(r => new[]
            {
                r.Title, r.SiteUrl, r.ServerRelativeUrl, r.Author, r.ModifiedBy,
                $"{r.Created:yyyy-MM-dd}", $"{r.LastModified:yyyy-MM-dd}", r.SizeBytes.ToString()
            }));

    /// <summary>
    /// The file search report, without a run's details.
    /// </summary>
    public static string BuildHtml(IEnumerable<SearchResult> results) =>
        ReportBuilder.BuildSearchHtml(null, results.Select(r => new SearchRow(r.Title, r.SiteUrl + r.ServerRelativeUrl, r.FileExtension,
            r.LibraryName, r.SizeBytes, r.Created == DateTime.MinValue ? null : r.Created, r.LastModified == DateTime.MinValue ? null : r.LastModified)));
}
