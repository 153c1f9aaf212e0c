using SharepointToolbox.Core.Models;

namespace SharepointToolbox.Services;

/// <summary>
/// Duplicate folders of a site (and its subsites), signed in with the profile.
/// </summary>
public interface IFolderDuplicatesService
{
    Task<Result<IReadOnlyList<DuplicateGroup>>> ScanFoldersAsync(TenantProfile profile, string siteUrl, DuplicateScanOptions options,
        CancellationToken ct, IProgress<OperationProgress> progress);
}
