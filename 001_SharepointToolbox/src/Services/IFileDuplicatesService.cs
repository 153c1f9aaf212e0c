using SharepointToolbox.Core.Models;

namespace SharepointToolbox.Services;

/// <summary>
/// Duplicate files of a site (and its subsites), signed in with the profile.
/// </summary>
public interface IFileDuplicatesService
{
    Task<Result<IReadOnlyList<DuplicateGroup>>> ScanFilesAsync(TenantProfile profile, string siteUrl, DuplicateScanOptions options,
        CancellationToken ct, IProgress<OperationProgress> progress);
}
