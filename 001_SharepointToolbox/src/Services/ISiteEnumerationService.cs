using SharepointToolbox.Core.Models;

namespace SharepointToolbox.Services;

/// <summary>
/// A site and the subsites below it, at every level.
/// </summary>
public interface ISiteEnumerationService
{
    Task<Result<SiteEnumeration>> GetSubsitesAsync(TenantProfile profile, string siteUrl, CancellationToken ct);
}
