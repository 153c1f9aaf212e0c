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
    /// Drops the session for tenantUrl so the next context request signs in again.
    /// </summary>
    Task ClearSessionAsync(string tenantUrl);

    bool IsAuthenticated(string tenantUrl);
}
