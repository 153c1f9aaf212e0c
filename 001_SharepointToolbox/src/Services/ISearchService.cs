using Microsoft.SharePoint.Client;
using SharepointToolbox.Core.Models;

namespace SharepointToolbox.Services;

/// <summary>
/// File search service: searches a SharePoint site for files matching
/// a SearchOptions instance and returns the SearchResult list.
/// </summary>
public interface ISearchService
{
    /// <summary>
    /// Async search, reporting progress and honoring the CancellationToken.
    /// Returns the materialized SearchResult list.
    /// </summary>
    Task<IReadOnlyList<SearchResult>> SearchFilesAsync(
        ClientContext ctx,
        SearchOptions options,
        IProgress<OperationProgress> progress,
        CancellationToken ct);

    /// <summary>
    /// The documents of the site (and its subsites) that match the criteria, and whose file name
    /// matches the regex when one is given, signed in with the profile.
    /// </summary>
    Task<Result<IReadOnlyList<SearchResult>>> SearchAsync(
        TenantProfile profile,
        string siteUrl,
        SearchCriteria criteria,
        System.Text.RegularExpressions.Regex? regex,
        CancellationToken ct,
        IProgress<OperationProgress> progress);
}
