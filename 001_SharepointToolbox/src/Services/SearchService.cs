using System.Globalization;
using Microsoft.SharePoint.Client.Search.Query;
using SharepointToolbox.Core.Helpers;
using SharepointToolbox.Core.Models;
using SharepointToolbox.Localization;

namespace SharepointToolbox.Services;

public class SearchService : ISearchService
{
    private readonly ISessionManager _sessions;

    public SearchService(ISessionManager sessions)
    {
        _sessions = sessions;
    }

    /// <summary>
    /// One query built from the criteria's clauses under the site's path; the library, the regex
    /// on the file name and the result cap are applied to its rows, and version history copies
    /// are left out. Failures come back as the result's error; cancellation passes through.
    /// </summary>
    public async Task<Result<IReadOnlyList<SearchResult>>> SearchAsync(
        TenantProfile profile,
        string siteUrl,
        SearchCriteria criteria,
        System.Text.RegularExpressions.Regex? regex,
        CancellationToken ct,
        IProgress<OperationProgress> progress)
    {
        try
        {
            var ctx = await _sessions.GetOrCreateSiteContextAsync(profile, siteUrl, ct);
            var kql = string.Join(" ", new[] { "IsDocument:true", $"Path:\"{siteUrl.TrimEnd('/')}/*\"",
                criteria.ExtensionsKql, criteria.TypeKql, criteria.DatesKql, criteria.AuthorsKql }.Where(c => !string.IsNullOrEmpty(c)));
            var options = new SearchOptions(null, regex?.ToString(), criteria.CreatedAfter, criteria.CreatedBefore, criteria.ModifiedAfter,
                criteria.ModifiedBefore, criteria.CreatedBy, criteria.ModifiedBy, criteria.Library, criteria.MaxResults, siteUrl)
            {
                UseRawKql = true,
                RawKql = kql
            };
            var found = await SearchFilesAsync(ctx, options, progress, ct);
            IReadOnlyList<SearchResult> results = found
                .Where(r => !r.Path!.Contains("/_vti_history/", StringComparison.OrdinalIgnoreCase))
                .Where(r => string.IsNullOrWhiteSpace(options.Library) || string.Equals(r.LibraryName, options.Library.Trim(), StringComparison.OrdinalIgnoreCase))
                .Where(r => regex == null || regex.IsMatch(r.Path![(r.Path!.LastIndexOf('/') + 1)..]))
                .Take(options.MaxResults)
                .ToList();
            return Result<IReadOnlyList<SearchResult>>.Ok(results);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            return Result<IReadOnlyList<SearchResult>>.Fail(ex.Message);
        }
    }

    /// <summary>
    /// Runs a single query of at most 500 rows with no paging, so later matches are not returned.
    /// Other failures are wrapped in ApplicationException with a localized message; cancellation
    /// passes through.
    /// </summary>
    public async Task<IReadOnlyList<SearchResult>> SearchFilesAsync(
        Microsoft.SharePoint.Client.ClientContext ctx,
        SearchOptions options,
        IProgress<OperationProgress>? progress,
        CancellationToken ct)
    {
        try
        {
            var kql = BuildKql(options);
            var query = new KeywordQuery(ctx)
            {
                QueryText = kql,
                RowLimit = 500,
                SelectProperties =
                {
                    "Title",
                    "Path",
                    "FileRef",
                    "SPWebUrl",
                    "SiteTitle",
                    "LibraryName",
                    "FileExtension",
                    "Author",
                    "ModifiedBy",
                    "Modified",
                    "Created",
                    "Size",
                    "ViewsLifetime",
                    "ViewsLastWeek"
                }
            };

            var executor = new SearchExecutor(ctx);
            var queryResult = executor.ExecuteQuery(query);
            await ctx.ExecuteQueryAsync();

            var results = new List<SearchResult>();

            // Only the RelevantResults table is used; without it the result is empty.
            var resultTable = queryResult.Value.FirstOrDefault(t => t.TableType == KnownTableTypes.RelevantResults);
            if (resultTable == null)
                return results;

            // total is the RowCount of this one result page and drives the progress ratio.
            var total = resultTable.RowCount;
            var index = 0;

            foreach (var row in resultTable.ResultRows)
            {
                ct.ThrowIfCancellationRequested();
                index++;

                var result = new SearchResult
                {
                    Title = GetSearchValueString(row, "Title"),
                    Path = GetSearchValueString(row, "Path") ?? GetSearchValueString(row, "FileRef") ?? string.Empty,
                    SiteUrl = GetSearchValueString(row, "SPWebUrl") ?? string.Empty,
                    ServerRelativeUrl = GetSearchValueString(row, "FileRef") ?? string.Empty,
                    SiteTitle = GetSearchValueString(row, "SiteTitle") ?? string.Empty,
                    LibraryName = GetSearchValueString(row, "LibraryName") ?? string.Empty,
                    FileExtension = GetSearchValueString(row, "FileExtension") ?? string.Empty,
                    Author = GetSearchValueString(row, "Author") ?? GetSearchValueString(row, "ModifiedBy") ?? string.Empty,
                    ModifiedBy = GetSearchValueString(row, "ModifiedBy") ?? string.Empty,
                    LastModified = GetSearchValueDateTime(row, "Modified") ?? DateTime.MinValue,
                    Created = GetSearchValueDateTime(row, "Created") ?? DateTime.MinValue,
                    SizeBytes = GetSearchValueLong(row, "Size"),
                    Version = string.Empty // Would need REST API call per item
                };

                results.Add(result);

                progress?.Report(new OperationProgress(
                    Current: index,
                    Total: total,
                    Message: LocalizationService.SearchProgress(index, total)));
            }

            return results;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            throw new ApplicationException(LocalizationService.SearchError(ex.Message), ex);
        }
    }

    /// <summary>
    /// Raw KQL is used only when UseRawKql is set and the text is not blank; otherwise the base is
    /// FileName or empty. For example, extensions ".pdf" and "docx" give FileExtension:(pdf OR
    /// docx).
    /// </summary>
    internal static string BuildKql(SearchOptions opts)
    {
        var baseKql = opts.UseRawKql && !string.IsNullOrWhiteSpace(opts.RawKql)
            ? opts.RawKql
            : opts.FileName ?? string.Empty;

        var filters = new Dictionary<string, string?>();

        if (opts.Extensions?.Length > 0)
            filters["FileExtension"] = "(" + string.Join(" OR ", opts.Extensions.Select(e => e.TrimStart('.'))) + ")";

        if (opts.ModifiedAfter is not null || opts.ModifiedBefore is not null)
            filters["Modified"] = $"{(opts.ModifiedAfter ?? DateTime.MinValue).ToString("yyyy-MM-dd")}..{(opts.ModifiedBefore ?? DateTime.MaxValue).ToString("yyyy-MM-dd")}";

        if ((opts.MinSizeKb is not null && opts.MinSizeKb > 0) || (opts.MaxSizeKb is not null && opts.MaxSizeKb > 0))
            filters["Size"] = $"{(opts.MinSizeKb > 0 ? opts.MinSizeKb.Value * 1024L : 0L)}..{(opts.MaxSizeKb > 0 ? opts.MaxSizeKb.Value * 1024L : long.MaxValue)}";

        return filters.Count == 0 ? baseKql : SearchKqlHelper.AppendRefiners(baseKql, filters);
    }

    /// <summary>
    /// A missing or unparsable value gives 0.
    /// </summary>
    internal static long GetSearchValueLong(IDictionary<string, object> row, string key) =>
        row.TryGetValue(key, out var v) && long.TryParse(v?.ToString(), out var n) ? n : 0L;

    internal static string? GetSearchValueString(IDictionary<string, object> row, string key)
    {
        if (!row.TryGetValue(key, out var v))
            return null;

        return v switch
        {
            null => null,
            string s => s,
            _ => v.ToString()
        };
    }

    internal static DateTime? GetSearchValueDateTime(IDictionary<string, object> row, string key)
    {
        if (!row.TryGetValue(key, out var v))
            return null;

        return v switch
        {
            DateTime dt => dt,
            string s when DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed) => parsed,
            _ => null
        };
    }
}
