using Microsoft.SharePoint.Client;
using SharepointToolbox.Core.Models;

namespace SharepointToolbox.Services;

/// <summary>
/// Keeps one authenticated ClientContext per tenant, returning the existing one or signing in when
/// none exists.
/// </summary>
public interface ISessionManager
{
    Task<ClientContext> GetOrCreateContextAsync(
        TenantProfile profile,
        CancellationToken ct = default);

    /// <summary>
    /// A context for one site of the profile's tenant, signed in with the tenant's session.
    /// </summary>
    Task<ClientContext> GetOrCreateSiteContextAsync(
        TenantProfile profile,
        string siteUrl,
        CancellationToken ct = default);

    /// <summary>
    /// Drops the session for tenantUrl so the next context request signs in again.
    /// </summary>
    Task ClearSessionAsync(string tenantUrl);

    bool IsAuthenticated(string tenantUrl);
}
