using SharepointToolbox.Core.Models;

namespace SharepointToolbox.Services;

/// <summary>
/// The saved tenant profiles, as the profile panel edits them.
/// </summary>
public interface ITenantProfileService
{
    Task<IReadOnlyList<TenantProfile>> GetAllAsync();

    /// <summary>
    /// Adds the profile, or replaces the one with its Id; the saved profile comes back.
    /// </summary>
    Task<Result<TenantProfile>> SaveAsync(TenantProfile profile);

    Task<Result> DeleteAsync(string id);

    /// <summary>
    /// Releases the profile's cached sign-in, so its tenant signs in again on the next request.
    /// </summary>
    void ClearCredentialResolver(TenantProfile profile);
}
