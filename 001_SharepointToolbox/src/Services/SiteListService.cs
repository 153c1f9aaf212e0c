/*
 * Lists the tenant's site collections through a search query for contentclass:STS_Site, run on the
 * admin site whose URL DeriveAdminUrl builds from the tenant URL. Results are read PageSize rows
 * at a time, moving StartRow forward until a page comes back short.
 */
using Microsoft.SharePoint.Client.Search.Query;
using SharepointToolbox.Core.Helpers;
using SharepointToolbox.Core.Models;

namespace SharepointToolbox.Services;

public class SiteListService : ISiteListService
{
    private const int PageSize = 500;

    private readonly ISessionManager _sessions;

    public SiteListService(ISessionManager sessions)
    {
        _sessions = sessions;
    }

    /// <summary>
    /// The tenant's admin address: https://contoso.sharepoint.com gives
    /// https://contoso-admin.sharepoint.com.
    /// </summary>
    public static string DeriveAdminUrl(string tenantUrl)
    {
        var uri = new Uri(tenantUrl);
        // Only the host is used, so the path and port are dropped. A host with no dot gives -1
        // here, and the range below then throws.
        var dot = uri.Host.IndexOf('.');
        return $"{uri.Scheme}://{uri.Host[..dot]}-admin{uri.Host[dot..]}";
    }

    /// <summary>
    /// The tenant's site collections, as search knows them from the admin site, in pages.
    /// </summary>
    public async Task<IReadOnlyList<SiteInfo>> GetSitesAsync(TenantProfile profile, IProgress<OperationProgress>? progress, CancellationToken ct)
    {
        var ctx = await _sessions.GetOrCreateSiteContextAsync(profile, DeriveAdminUrl(profile.TenantUrl), ct);
        var query = new KeywordQuery(ctx) { QueryText = "contentclass:STS_Site", RowLimit = PageSize, SelectProperties = { "Title", "Path" } };
        var sites = new List<SiteInfo>();
        while (true)
        {
            ct.ThrowIfCancellationRequested();
            // ExecuteQuery only queues the search, and result.Value is filled only once
            // ExecuteQueryRetryAsync has run.
            var result = new SearchExecutor(ctx).ExecuteQuery(query);
            await ExecuteQueryRetryHelper.ExecuteQueryRetryAsync(ctx, progress, ct);
            var table = result.Value.First(t => t.TableType == KnownTableTypes.RelevantResults);
            sites.AddRange(table.ResultRows.Select(row => new SiteInfo((string)row["Path"], row["Title"]?.ToString() ?? "")));
            progress?.Report(new OperationProgress(sites.Count, table.TotalRows, $"Listing sites ({sites.Count}/{table.TotalRows})..."));
            // 1200 sites take pages of 500, 500 and 200. With exactly 1000 sites, a third request
            // returns 0 rows and ends the loop.
            if (table.RowCount < PageSize)
                return sites;
            query.StartRow += PageSize;
        }
    }
}
