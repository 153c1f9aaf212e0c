using SharepointToolbox.Core.Models;

namespace SharepointToolbox.Services;

/// <summary>
/// Site listing service for a tenant.
/// </summary>
public interface ISiteListService
{
    /// <summary>
    /// Enumerates the sites of the given tenant.
    /// </summary>
    Task<IReadOnlyList<SiteInfo>> GetSitesAsync(
        TenantProfile profile,
        IProgress<OperationProgress>? progress,
        CancellationToken ct);
}
