/*
 * Lists a site's subsites at every depth and turns a starting URL into the URLs that the scan
 * services visit. GetSubsitesAsync loads the root web with its Webs. AddSubsitesAsync then loads
 * each subsite's Webs in turn, one round trip per subsite, adding each subsite before its children
 * so the list comes out depth-first.
 */
using Microsoft.SharePoint.Client;
using SharepointToolbox.Core.Helpers;
using SharepointToolbox.Core.Models;

namespace SharepointToolbox.Services;

public class SiteEnumerationService : ISiteEnumerationService
{
    private readonly ISessionManager _sessions;

    public SiteEnumerationService(ISessionManager sessions)
    {
        _sessions = sessions;
    }

    /// <summary>
    /// Failures come back as the result's error; cancellation passes through.
    /// </summary>
    public async Task<Result<SiteEnumeration>> GetSubsitesAsync(TenantProfile profile, string siteUrl, CancellationToken ct)
    {
        try
        {
            var ctx = await _sessions.GetOrCreateSiteContextAsync(profile, siteUrl, ct);
            ctx.Load(ctx.Web, w => w.Title, w => w.Url, w => w.Webs);
            await ExecuteQueryRetryHelper.ExecuteQueryRetryAsync(ctx, null, ct);
            var subsites = new List<SiteInfo>();
            await AddSubsitesAsync(ctx, ctx.Web, subsites, ct);
            return Result<SiteEnumeration>.Ok(new SiteEnumeration(new SiteInfo(ctx.Web.Url, ctx.Web.Title), subsites));
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            return Result<SiteEnumeration>.Fail(ex.Message);
        }
    }

    /// <summary>
    /// The site's URL and, with includeSubsites, its subsites' after it.
    /// </summary>
    internal static async Task<List<string>> SiteUrlsAsync(ISessionManager sessions, TenantProfile profile, string siteUrl,
        bool includeSubsites, CancellationToken ct)
    {
        // No server request is made here, and the URL is returned exactly as given.
        if (!includeSubsites)
            return [siteUrl];
        var subsites = await new SiteEnumerationService(sessions).GetSubsitesAsync(profile, siteUrl, ct);
        // A failed enumeration is thrown as an exception, so callers that catch exceptions report
        // its message as their own error.
        return subsites.IsSuccess ? [siteUrl, .. subsites.Value!.Subsites.Select(s => s.Url)] : throw new InvalidOperationException(subsites.Error);
    }

    private static async Task AddSubsitesAsync(ClientContext ctx, Web web, List<SiteInfo> subsites, CancellationToken ct)
    {
        foreach (var subsite in web.Webs)
        {
            // The next level must be loaded before the recursive call reads subsite.Webs.
            ctx.Load(subsite.Webs);
            await ExecuteQueryRetryHelper.ExecuteQueryRetryAsync(ctx, null, ct);
            subsites.Add(new SiteInfo(subsite.Url, subsite.Title));
            await AddSubsitesAsync(ctx, subsite, subsites, ct);
        }
    }
}
